/*
 * Runs database backup and restore, plus a daily automatic backup with rotation, opening a DI
 * scope on each call and resolving from it either a handler for a backup or restore command or the
 * IDatabaseMaintenance port directly. The automatic path reads Backup:AutomaticCount, skips the
 * run when a file for today already exists under DefaultFolder\Auto, then deletes the oldest
 * automatic files beyond that count.
 */
using System.IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QuadaNex.Application;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Client.Wpf.Services.Interfaces;

namespace QuadaNex.Client.Wpf.Services.Local;

/// <summary>
/// Service de sauvegarde et de restauration de la base ; chaque appel ouvre son propre
/// scope. Gère aussi la sauvegarde automatique quotidienne et la rotation des copies.
/// </summary>
internal sealed class LocalDatabaseBackupService(IServiceScopeFactory scopeFactory, IConfiguration configuration) : IDatabaseBackupService
{
    public string DefaultFolder
    {
        get
        {
            // DefaultFolder is read through a new scope on every get, because IDatabaseMaintenance
            // is resolved from a scope.
            using var scope = scopeFactory.CreateScope();
            return scope.ServiceProvider.GetRequiredService<IDatabaseMaintenance>().DefaultFolder;
        }
    }

    public async Task<DatabaseBackupDto> BackupAsync(string filePath, CancellationToken cancellationToken = default)
    {
        using var scope = scopeFactory.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<IHandler<BackupDatabaseCommand, DatabaseBackupDto>>()
            .HandleAsync(new BackupDatabaseCommand(filePath), cancellationToken);
    }

    public async Task<DatabaseRestoreDto> RestoreAsync(string filePath, CancellationToken cancellationToken = default)
    {
        using var scope = scopeFactory.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<IHandler<RestoreDatabaseCommand, DatabaseRestoreDto>>()
            .HandleAsync(new RestoreDatabaseCommand(filePath), cancellationToken);
    }

    private const string AutomaticPrefix = "QuadaNex-auto-";

    public async Task<DatabaseBackupDto?> RunAutomaticBackupAsync(CancellationToken cancellationToken = default)
    {
        var keep = configuration.GetValue("Backup:AutomaticCount", 7);
        using var scope = scopeFactory.CreateScope();
        var maintenance = scope.ServiceProvider.GetRequiredService<IDatabaseMaintenance>();
        // A count of zero or less, or a maintenance port that is not supported, turns the
        // automatic backup off and makes the method return null.
        if (keep <= 0 || !maintenance.IsSupported)
        {
            return null;
        }

        var folder = Path.Combine(maintenance.DefaultFolder, "Auto");
        // The date prefix marks one backup per calendar day, for example QuadaNex-auto-20240131.
        var prefix = $"{AutomaticPrefix}{DateTime.Today:yyyyMMdd}";
        // EnumerateFiles throws on a missing directory, so the Exists check guards the first run.
        if (Directory.Exists(folder) && Directory.EnumerateFiles(folder, $"{prefix}*.bak").Any())
        {
            return null; // déjà sauvegardé aujourd'hui
        }

        var backup = await maintenance.BackupAsync(
            Path.Combine(folder, $"{prefix}-{DateTime.Now:HHmmss}.bak"), cancellationToken).ConfigureAwait(false);
        // Names share the prefix followed by yyyyMMdd-HHmmss, so descending name order puts the
        // newest first; with keep 7 and nine files, Skip leaves only the two oldest to delete.
        var stale = new DirectoryInfo(folder).GetFiles("QuadaNex-auto-*.bak")
            .OrderByDescending(f => f.Name)
            .Skip(keep);
        foreach (var file in stale)
        {
            file.Delete();
        }

        return backup;
    }
}
