namespace QuadaNex.Application.Dto;

/// <summary>
/// Archive applicative : nom de fichier, contenu et métadonnées.
/// </summary>
public sealed record CompanyBackupDto(string FileName, byte[] Content, CompanyBackupInfoDto Info);
