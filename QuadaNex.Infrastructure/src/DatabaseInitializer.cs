using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using QuadaNex.Application.Ports;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure;

/// <summary>
/// Initialise la base QuadaNex : applique les migrations (base relationnelle) ou crée le schéma
/// (fournisseur non relationnel, ex. base en mémoire des tests), puis seed le paramétrage légal par défaut
/// (idempotent).
/// </summary>
public static class DatabaseInitializer
{
    /// <summary>Initialise la base du produit QuadaNex.</summary>
    public static async Task InitializeQuadaNexDatabaseAsync(
        this IServiceProvider serviceProvider,
        CancellationToken cancellationToken = default)
    {
        using var scope = serviceProvider.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<QuadaNexDbContext>();
        // Relational providers apply migrations. Others, such as the in-memory provider, only get
        // the schema built from the model, because migrations need a relational store.
        if (context.Database.IsRelational())
        {
            await context.Database.MigrateAsync(cancellationToken).ConfigureAwait(false);
        }
        else
        {
            await context.Database.EnsureCreatedAsync(cancellationToken).ConfigureAwait(false);
        }

        // Seeding must run before the upgrade. The seed does nothing once any row exists, and the
        // upgrade returns early on an empty table. So a new database gets all three sets, and an
        // existing one is rewritten in place.
        await LegalParametersSeed.SeedAsync(context, cancellationToken).ConfigureAwait(false);
        await LegalParametersSeed.UpgradeAsync(context, cancellationToken).ConfigureAwait(false);

        // Only users with a normalized name count here. While none exists, this admin account is
        // added again on every start.
        var hasUsers = await context.Users.AnyAsync(c => c.NormalizedUserName != null, cancellationToken)
            .ConfigureAwait(false);
        if (!hasUsers)
        {
            var hasher = scope.ServiceProvider.GetRequiredService<IPasswordHasher>();

            context.Users.Add(new UserEntity
            {
                Id = Guid.NewGuid(),
                UserName = "admin",
                NormalizedUserName = "ADMIN",
                PasswordHash = hasher.Hash("123456"),
                IsAdmin = true,
                IsActive = true
            });

            await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
