using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="ExerciceBeneficiariesEntity"/>.
/// </summary>
public sealed class ExerciceBeneficiariesEntityConfiguration : IEntityTypeConfiguration<ExerciceBeneficiariesEntity>
{
    public void Configure(EntityTypeBuilder<ExerciceBeneficiariesEntity> builder)
    {
        builder.HasKey(x => x.Id);

        // Une liste vide est stockée sans JSON.
        builder.Property(x => x.PlansJson)
               .IsRequired(false);

        builder.Property(x => x.StockOptionsJson)
               .IsRequired(false);

        // Une seule ligne de bénéficiaires par exercice.
        builder.HasIndex(x => x.ExerciceId)
               .IsUnique();
    }
}
