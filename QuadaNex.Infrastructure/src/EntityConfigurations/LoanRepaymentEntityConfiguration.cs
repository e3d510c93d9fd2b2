/*
 * Maps each loan repayment with Id as its key. Its Amount uses decimal(18,2), the same precision
 * as the loan amount.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="LoanRepaymentEntity"/>.
/// </summary>
public sealed class LoanRepaymentEntityConfiguration : IEntityTypeConfiguration<LoanRepaymentEntity>
{
    public void Configure(EntityTypeBuilder<LoanRepaymentEntity> builder)
    {
        builder.HasKey(x => x.Id);

        // Up to sixteen integer digits and two decimals.
        builder.Property(x => x.Amount)
               .HasColumnType("decimal(18,2)");
    }
}
