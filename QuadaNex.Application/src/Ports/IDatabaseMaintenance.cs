using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Ports;

/// <summary>
/// Sauvegarde et restauration de la base — complètes par nature (toutes les entreprises), contrairement
/// à l'archivage d'une seule société.
/// </summary>
public interface IDatabaseMaintenance
{
    /// <summary>Indique si la base se prête à la sauvegarde par l'application.</summary>
    bool IsSupported { get; }

    /// <summary>Le répertoire proposé pour la sauvegarde.</summary>
    string DefaultFolder { get; }

    /// <summary>
    /// Check IsSupported before calling.
    /// </summary>
    Task<DatabaseBackupDto> BackupAsync(string filePath, CancellationToken cancellationToken = default);
    /// <summary>
    /// Restores the whole database, replacing every company.
    /// </summary>
    Task RestoreAsync(string filePath, CancellationToken cancellationToken = default);
}
