/*
 * Maps payslip lines for EF Core with Id as the key. Base and both amounts are stored as
 * decimal(18,2), and Rate as decimal(18,4).
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="PayslipLineEntity"/>.
/// </summary>
public sealed class PayslipLineEntityConfiguration : IEntityTypeConfiguration<PayslipLineEntity>
{
    public void Configure(EntityTypeBuilder<PayslipLineEntity> builder)
    {
        builder.HasKey(x => x.Id);

        builder.Property(x => x.Base)
               .HasColumnType("decimal(18,2)");

        builder.Property(x => x.EmployeeAmount)
               .HasColumnType("decimal(18,2)");

        builder.Property(x => x.EmployerAmount)
               .HasColumnType("decimal(18,2)");

        // Rate keeps two more decimals than the amounts. A rate such as 0.0448 is stored whole,
        // while an amount keeps only two places.
        builder.Property(x => x.Rate)
               .HasColumnType("decimal(18,4)");
    }
}
