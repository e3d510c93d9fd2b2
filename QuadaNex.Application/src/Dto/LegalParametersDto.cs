using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Application.Dto;

/// <summary>Paramètres légaux (contenu versionné).</summary>
public sealed record LegalParametersDto(
    Guid Id,
    string Code,
    string Label,
    DateTime ValidFrom,
    DateTime? ValidTo,
    string? Source,
    ParameterStatus Status,
    LegalContent Content)
{
    /// <summary>Mappe l'entité vers le DTO.</summary>
    public static LegalParametersDto FromEntity(QuadaNex.Domain.Entities.LegalParameters p) => new(
        p.Id, p.Code, p.Label, p.ValidFrom, p.ValidTo, p.Source, p.Status, p.Content);
}
