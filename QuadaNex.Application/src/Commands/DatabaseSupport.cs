using QuadaNex.Application.Ports;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

/// <summary>Safeguards of the database maintenance: SQL Server only, file under the database folder.</summary>
internal static class DatabaseSupport
{
    public static void EnsureSupported(IDatabaseMaintenance database)
    {
        if (!database.IsSupported)
        {
            throw new DomainException("La sauvegarde n'est disponible qu'avec une base SQL Server.");
        }
    }

    /// <summary>
    /// The name is the prefix plus the local time to the second, so two calls within the same
    /// second give the same path.
    /// </summary>
    public static string DatedPath(string folder, string prefix)
        => Path.Combine(folder, $"{prefix}-{DateTime.Now:yyyyMMdd-HHmmss}.bak");
}
