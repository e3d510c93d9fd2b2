using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Dto;

/// <summary>
/// Aperçu d'une archive .greet (F24) : métadonnées du dossier sauvegardé et dossier actuellement
/// ouvert qui serait remplacé si la restauration était confirmée.
/// </summary>
public sealed record CompanyRestorePreviewDto(
    CompanyBackupInfoDto Backup,
    Guid? ReplacedCompanyId,
    string? ReplacedCompanyName,
    string? ReplacedCompanyCode);
