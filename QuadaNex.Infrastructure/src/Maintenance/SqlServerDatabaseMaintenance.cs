using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Infrastructure.Maintenance;

/// <summary>
/// Sauvegarde et restauration de toute la base, par <c>BACKUP DATABASE</c> et
/// <c>RESTORE DATABASE</c> : SQL Server seulement. Le fichier est écrit et lu par le service SQL
/// Server lui-même.
/// </summary>
public sealed class SqlServerDatabaseMaintenance(QuadaNexDbContext context) : IDatabaseMaintenance
{
    public bool IsSupported => context.Database.IsSqlServer();

    /// <summary>
    /// Un dossier local, quel que soit le fournisseur ; il n'est pas créé ici. Avec SQL Server, le
    /// dossier commun du poste, où le service SQL Server peut aussi écrire ; sinon celui de
    /// l'utilisateur.
    /// </summary>
    public string DefaultFolder
    {
        get
        {
            var root = Environment.GetFolderPath(IsSupported
                ? Environment.SpecialFolder.CommonApplicationData
                : Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(string.IsNullOrEmpty(root) ? Path.GetTempPath() : root, "QuadaNex", "Sauvegardes");
        }
    }

    public async Task<DatabaseBackupDto> BackupAsync(string filePath, CancellationToken cancellationToken = default)
    {
        var sql = "BACKUP DATABASE " + QuoteName(context.Database.GetDbConnection().Database) + " TO DISK = @path WITH FORMAT, INIT";
        await context.Database.ExecuteSqlRawAsync(
            sql,
            [new SqlParameter("@path", filePath)],
            cancellationToken);

        // Le fichier est sur le poste du serveur : sa taille n'est connue que s'il est aussi
        // visible d'ici.
        var file = new FileInfo(filePath);
        return new DatabaseBackupDto(filePath, file.Exists ? file.Length : 0, DateTime.Now);
    }

    /// <summary>
    /// Remplace la base courante par la sauvegarde, depuis <c>master</c> : la base passe en
    /// utilisateur unique le temps de la restauration, puis revient en multi-utilisateur.
    /// </summary>
    public async Task RestoreAsync(string filePath, CancellationToken cancellationToken = default)
    {
        var database = QuoteName(context.Database.GetDbConnection().Database);
        var builder = new SqlConnectionStringBuilder(context.Database.GetConnectionString())
        {
            InitialCatalog = "master",
            Pooling = false
        };

        await using (var connection = new SqlConnection(builder.ConnectionString))
        {
            await connection.OpenAsync(cancellationToken);
            await ExecuteAsync(connection, $"ALTER DATABASE {database} SET SINGLE_USER WITH ROLLBACK IMMEDIATE", null, cancellationToken);
            try
            {
                await ExecuteAsync(connection, $"RESTORE DATABASE {database} FROM DISK = @path WITH REPLACE", filePath, cancellationToken);
            }
            finally
            {
                await ExecuteAsync(connection, $"ALTER DATABASE {database} SET MULTI_USER", null, CancellationToken.None);
            }
        }

        // Les connexions du pool visaient l'ancienne base : elles ont été coupées.
        SqlConnection.ClearAllPools();
    }

    private static async Task ExecuteAsync(SqlConnection connection, string sql, string? path, CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        // Une restauration peut dépasser le délai par défaut de 30 secondes.
        command.CommandTimeout = 0;
        if (path is not null)
            command.Parameters.Add(new SqlParameter("@path", path));
        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>Le nom de la base en identifiant SQL Server : <c>[nom]</c>, <c>]</c> doublé.</summary>
    private static string QuoteName(string name) => "[" + name.Replace("]", "]]") + "]";
}
