using QuadaNex.Domain.Payroll;

namespace QuadaNex.Application.Commands;

/// <summary>Crée ou met à jour un jeu législatif.</summary>
public sealed record SaveLegalParametersCommand(
    Guid? Id,
    string Code,
    string Label,
    DateTime ValidFrom,
    DateTime? ValidTo,
    string? Source,
    LegalContent Content);
