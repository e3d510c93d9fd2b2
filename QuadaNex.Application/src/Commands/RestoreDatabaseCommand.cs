using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Restores the working database from a backup file. A backup of the data as they
/// stand is written first, in the database folder, so that the restoration itself
/// can be undone afterwards: restoring data is never irreversible.
/// </summary>
public sealed record RestoreDatabaseCommand(string FilePath);

/// <summary>Handles <see cref="RestoreDatabaseCommand"/>.</summary>
public sealed class RestoreDatabaseCommandHandler : IHandler<RestoreDatabaseCommand, DatabaseRestoreDto>
{
    private readonly IDatabaseMaintenance _database;

    /// <summary>Wires the handler over its ports.</summary>
    public RestoreDatabaseCommandHandler(IDatabaseMaintenance database)
    {
        _database = database;
    }

    /// <inheritdoc />
    public async Task<DatabaseRestoreDto> HandleAsync(
        RestoreDatabaseCommand command,
        CancellationToken cancellationToken = default)
    {
        // Checked first, so an unsupported database fails before any file is written.
        DatabaseSupport.EnsureSupported(_database);
        if (string.IsNullOrWhiteSpace(command.FilePath))
        {
            throw new Domain.Exceptions.DomainException("Choisissez le fichier de sauvegarde à restaurer.");
        }
        // The safety backup is written before the restore; if it fails, the restore is never
        // attempted, and the current data are left untouched.
        DatabaseBackupDto safety = await _database.BackupAsync(
            DatabaseSupport.DatedPath(_database.DefaultFolder, "avant-restauration"), cancellationToken);
        // Surrounding spaces in the chosen path are removed before it is used.
        await _database.RestoreAsync(command.FilePath.Trim(), cancellationToken);
        return new DatabaseRestoreDto(safety);
    }
}
