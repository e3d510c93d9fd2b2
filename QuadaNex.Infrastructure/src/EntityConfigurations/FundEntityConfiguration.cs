/*
 * Maps the fund entity with Id as its key. The employee and employer rates keep four decimals; the
 * fixed amounts and the deductible cap percentage keep two.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="FundEntity"/>.
/// </summary>
public sealed class FundEntityConfiguration : IEntityTypeConfiguration<FundEntity>
{
    public void Configure(EntityTypeBuilder<FundEntity> builder)
    {
        builder.HasKey(x => x.Id);

        // Rates keep four decimal places; the amounts below keep two, as currency.
        builder.Property(x => x.EmployeeRate)
               .HasColumnType("decimal(18,4)");

        builder.Property(x => x.EmployerRate)
               .HasColumnType("decimal(18,4)");

        builder.Property(x => x.EmployeeAmount)
               .HasColumnType("decimal(18,2)");

        builder.Property(x => x.EmployerAmount)
               .HasColumnType("decimal(18,2)");

        // A percentage stored with only two decimals, unlike the rates.
        builder.Property(x => x.DeductibleCapPercent)
               .HasColumnType("decimal(18,2)");
    }
}
