using System;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Dto;

/// <summary>
/// Vue plate d'un exercice — la donnée que la présentation affiche, telle quelle.
/// </summary>
public sealed record ExerciceDto(
    Guid Id,
    Guid CompanyId,
    string Label,
    DateTime StartDate,
    DateTime EndDate,
    ExerciceStatus Status)
{
    /// <summary>
    /// Only the Open status counts as open. Every other status reads as false.
    /// </summary>
    public bool IsOpen => Status == ExerciceStatus.Open;

    /// <summary>
    /// This copies the fields one for one, with no lookup or derived value.
    /// </summary>
    public static ExerciceDto FromEntity(Exercice exercice) => new(
        exercice.Id, exercice.CompanyId, exercice.Label, exercice.StartDate, exercice.EndDate, exercice.Status);
}
