using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Application.Dto;

/// <summary>
/// Bilan de l'ouverture d'un exercice : le nouvel exercice ouvert, le précédent clôturé le
/// cas échéant et le nombre de périodes créées.
/// </summary>
public sealed record ExerciceChangeDto(
    ExerciceDto? Opened,
    ExerciceDto? Closed,
    int PeriodsCreated);
