/*
 * Maps the earning entity with Id as its key and gives explicit SQL decimal types to its four
 * numeric columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="EarningEntity"/>.
/// </summary>
public sealed class EarningEntityConfiguration : IEntityTypeConfiguration<EarningEntity>
{
    public void Configure(EntityTypeBuilder<EarningEntity> builder)
    {
        builder.HasKey(x => x.Id);

        // The percentage keeps four decimal places; the amount and caps below keep two.
        builder.Property(x => x.PercentOfBase)
               .HasColumnType("decimal(18,4)");

        builder.Property(x => x.DefaultAmount)
               .HasColumnType("decimal(18,2)");

        // The caps keep two decimals, like currency amounts.
        builder.Property(x => x.IncomeTaxExemptCap)
               .HasColumnType("decimal(18,2)");

        builder.Property(x => x.CnssExemptCap)
               .HasColumnType("decimal(18,2)");
    }
}
