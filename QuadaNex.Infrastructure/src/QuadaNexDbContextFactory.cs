/*
 * Lets the EF Core design-time tools build the context: the first argument, when given, is the
 * connection string, otherwise a local SQL Server default is used.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace QuadaNex.Infrastructure;

internal sealed class QuadaNexDbContextFactory : IDesignTimeDbContextFactory<QuadaNexDbContext>
{
    private const string DefaultConnectionString = "Server=(localdb)\\MSSQLLocalDB;Database=QuadaNex;Trusted_Connection=True;MultipleActiveResultSets=true";

    public QuadaNexDbContext CreateDbContext(string[] args)
    {
        string connectionString = args.Length > 0 ? args[0] : DefaultConnectionString;
        var options = new DbContextOptionsBuilder<QuadaNexDbContext>()
            .UseSqlServer(connectionString)
            .Options;
        // No scope provider is passed, so the tenant filters return rows of every company.
        return new QuadaNexDbContext(options);
    }
}
