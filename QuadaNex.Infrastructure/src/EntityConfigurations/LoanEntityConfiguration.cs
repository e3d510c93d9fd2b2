/*
 * Maps the loan entity with Id as its key and stores Amount as decimal(18,2), which allows sixteen
 * integer digits and two decimals.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="LoanEntity"/>.
/// </summary>
public sealed class LoanEntityConfiguration : IEntityTypeConfiguration<LoanEntity>
{
    public void Configure(EntityTypeBuilder<LoanEntity> builder)
    {
        builder.HasKey(x => x.Id);

        // Two decimals, the same scale as repayments.
        builder.Property(x => x.Amount)
               .HasColumnType("decimal(18,2)");
    }
}
