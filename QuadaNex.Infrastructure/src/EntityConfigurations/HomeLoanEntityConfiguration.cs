/*
 * Maps the home-loan entity with Id as its key, the principal as a two-decimal amount, and the
 * annual rate with four decimals.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="HomeLoanEntity"/>.
/// </summary>
public sealed class HomeLoanEntityConfiguration : IEntityTypeConfiguration<HomeLoanEntity>
{
    public void Configure(EntityTypeBuilder<HomeLoanEntity> builder)
    {
        builder.HasKey(x => x.Id);

        builder.Property(x => x.Principal)
               .HasColumnType("decimal(18,2)");

        // Four decimals keep a rate such as 4.2500 exact.
        builder.Property(x => x.AnnualRate)
               .HasColumnType("decimal(18,4)");
    }
}
