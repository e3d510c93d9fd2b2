using System.Threading;
using System.Threading.Tasks;
using QuadaNex.Application.Dto;

namespace QuadaNex.Client.Wpf.Services.Interfaces;

/// <summary>La sauvegarde et la remise à l'état de la base entière — toutes les sociétés.</summary>
public interface IDatabaseBackupService
{
    /// <summary>Le dossier par défaut des copies, celui des sauvegardes automatiques.</summary>
    string DefaultFolder { get; }

    /// <summary>Produit une copie de la base.</summary>
    /// <param name="filePath">Le fichier à produire.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>La sauvegarde produite.</returns>
    Task<DatabaseBackupDto> BackupAsync(string filePath, CancellationToken cancellationToken = default);

    /// <summary>Remet la base en place depuis un fichier.</summary>
    /// <param name="filePath">Le fichier à remettre en place.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Ce qui a été mis en place.</returns>
    Task<DatabaseRestoreDto> RestoreAsync(string filePath, CancellationToken cancellationToken = default);

    /// <summary>Produit la sauvegarde automatique.</summary>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>La sauvegarde produite.</returns>
    Task<DatabaseBackupDto> RunAutomaticBackupAsync(CancellationToken cancellationToken = default);
}
