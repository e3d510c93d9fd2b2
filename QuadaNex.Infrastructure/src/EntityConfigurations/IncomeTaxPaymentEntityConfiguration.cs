using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="IncomeTaxPaymentEntity"/>.
/// </summary>
public sealed class IncomeTaxPaymentEntityConfiguration : IEntityTypeConfiguration<IncomeTaxPaymentEntity>
{
    public void Configure(EntityTypeBuilder<IncomeTaxPaymentEntity> builder)
    {
        builder.HasKey(x => x.Id);

        builder.Property(x => x.Principal)
               .HasColumnType("decimal(18,2)");

        builder.Property(x => x.Penalty)
               .HasColumnType("decimal(18,2)");

        builder.Property(x => x.Surcharge)
               .HasColumnType("decimal(18,2)");

        // Un seul versement par mois d'un exercice d'un dossier.
        builder.HasIndex(x => new { x.CompanyId, x.ExerciceId, x.Month })
               .IsUnique();
    }
}
