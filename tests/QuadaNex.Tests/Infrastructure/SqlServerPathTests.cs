/*
 * These tests check the SQL Server configuration without a reachable server. The context points at
 * an address where nothing listens, and the migration checks work from the model alone. A separate
 * in-memory host checks that backup and restore commands fail with a message naming SQL Server.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Infrastructure;

namespace QuadaNex.Tests.Infrastructure;

/// <summary>Le chemin SQL Server, vérifié sans serveur : migration, script, sauvegarde refusée en mémoire.</summary>
public sealed class SqlServerPathTests
{
    [Fact]
    public void The_migration_matches_the_model_and_its_idempotent_script_generates()
    {
        // The one-second connect timeout and unused port mean nothing here needs a live database.
        // The model comparison and script generation never open a connection.
        var options = new DbContextOptionsBuilder<QuadaNexDbContext>()
            .UseSqlServer("Server=127.0.0.1,1;Database=QuadaNex;Connect Timeout=1").Options;
        using var context = new QuadaNexDbContext(options);

        // This fails if the entity model has changed since the latest migration was added.
        Assert.False(context.Database.HasPendingModelChanges());
        // The idempotent script wraps each migration in a check against the migration history, so
        // running it again on an up-to-date database changes nothing.
        var script = context.GetService<IMigrator>().GenerateScript(options: MigrationsSqlGenerationOptions.Idempotent);
        Assert.Contains("CREATE TABLE [Employees]", script);
        // The newest migration's identifier must appear in the script, which shows the script
        // reaches the latest migration.
        Assert.Contains(context.Database.GetMigrations().Last(), script);
    }

    [Fact]
    public async Task Database_backup_and_restore_are_refused_on_the_in_memory_store()
    {
        var host = await AppHost.StartAsync();
        // The default backup folder is read through the maintenance service. The restore path
        // below is then built from that folder.
        var folder = await host.Use<IDatabaseMaintenance, string>(d => Task.FromResult(d.DefaultFolder));
        Assert.False(string.IsNullOrWhiteSpace(folder));

        // Backup with no path and restore with a path are both refused on the in-memory store. The
        // two error messages must name SQL Server as the requirement.
        var backup = await Assert.ThrowsAsync<DomainException>(() => host.Run<DatabaseBackupDto>(new BackupDatabaseCommand(null)));
        var restore = await Assert.ThrowsAsync<DomainException>(() => host.Run<DatabaseRestoreDto>(new RestoreDatabaseCommand(Path.Combine(folder, "x.bak"))));
        Assert.All(new[] { backup, restore }, e => Assert.Contains("SQL Server", e.Message));
    }
}
