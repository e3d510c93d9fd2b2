using QuadaNex.Application.Dto;

namespace QuadaNex.Client.Wpf.Services.Interfaces;

/// <summary>Les sauvegardes de données de société : créer et remettre un dossier.</summary>
public interface ICompanyBackupService
{
    /// <summary>Sauvegarde la société courante.</summary>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>La sauvegarde produite.</returns>
    Task<CompanyBackupDto> BackupAsync(CancellationToken cancellationToken = default);

    /// <summary>Ce que contient une sauvegarde, sans rien modifier.</summary>
    /// <param name="content">Le fichier sauvegardé.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le contenu.</returns>
    Task<CompanyRestorePreviewDto> PreviewAsync(byte[] content, CancellationToken cancellationToken = default);

    /// <summary>Supprime une société.</summary>
    /// <param name="companyId">La société.</param>
    /// <param name="confirmName">Son nom, garde contre la suppression par accident.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Ce qui a été effacé.</returns>
    Task<CompanyDeletionDto> DeleteAsync(
        Guid companyId, string confirmName, CancellationToken cancellationToken = default);

    /// <summary>Remet une société en place depuis sa sauvegarde.</summary>
    /// <param name="content">Le fichier sauvegardé.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Ce qui a été restauré.</returns>
    Task<CompanyRestoreDto> RestoreAsync(byte[] content, CancellationToken cancellationToken = default);
}
