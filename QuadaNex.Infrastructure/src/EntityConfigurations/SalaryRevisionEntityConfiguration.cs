using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="SalaryRevisionEntity"/>.
/// </summary>
public sealed class SalaryRevisionEntityConfiguration : IEntityTypeConfiguration<SalaryRevisionEntity>
{
    /// <summary>
    /// Money is stored as decimal(18,2), so values with more than two decimals are rounded to cents
    /// when saved.
    /// </summary>
    public void Configure(EntityTypeBuilder<SalaryRevisionEntity> builder)
    {
        builder.HasKey(x => x.Id);

        builder.Property(x => x.BaseSalary)
               .HasColumnType("decimal(18,2)");

        builder.Property(x => x.Reason)
               .HasMaxLength(300);

        // Un seul salaire à une date précise pour un employé donné
        builder.HasIndex(x => new { x.EmployeeId, x.EffectiveFrom })
               .IsUnique();
    }
}
