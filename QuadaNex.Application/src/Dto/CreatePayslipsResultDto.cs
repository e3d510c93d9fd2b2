using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Dto;

/// <summary>Résultat de la création de bulletins à partir des temps d'activité d'un lot.</summary>
public sealed record CreatePayslipsResultDto(
    int Created,
    int Skipped,
    IReadOnlyList<string> Failures);
