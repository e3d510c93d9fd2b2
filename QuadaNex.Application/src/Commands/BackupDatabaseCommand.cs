using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Commands;

/// <summary>Back up the whole database to a file. <paramref name="FilePath"/> is the file to write; when it is omitted, a dated file
/// in the default folder is used.</summary>
public sealed record BackupDatabaseCommand(string? FilePath = null);

public sealed class BackupDatabaseCommandHandler(IDatabaseMaintenance database) : IHandler<BackupDatabaseCommand, DatabaseBackupDto>
{
    public Task<DatabaseBackupDto> HandleAsync(BackupDatabaseCommand command, CancellationToken cancellationToken = default)
    {
        // This check runs before any path is built, so an unsupported database fails without
        // resolving a target.
        DatabaseSupport.EnsureSupported(database);
        // A blank or whitespace path falls back to a dated file in the default folder; a given
        // path is trimmed.
        var target = string.IsNullOrWhiteSpace(command.FilePath)
            ? DatabaseSupport.DatedPath(database.DefaultFolder, "QuadaNex")
            : command.FilePath.Trim();
        return database.BackupAsync(target, cancellationToken);
    }
}
