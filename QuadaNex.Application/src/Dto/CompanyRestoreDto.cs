using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Dto;

/// <summary>Résultat de restauration d'un dossier employeur (F24).</summary>
public sealed record CompanyRestoreDto(
    Guid Id,
    string Name,
    string Code,
    bool Replaced,
    string? SafetyCopyPath,
    IReadOnlyList<string> LegalParametersAdded);
