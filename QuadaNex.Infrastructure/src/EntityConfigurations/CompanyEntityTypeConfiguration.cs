using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="CompanyEntity"/>.
/// </summary>
public sealed class CompanyEntityTypeConfiguration : IEntityTypeConfiguration<CompanyEntity>
{
    public void Configure(EntityTypeBuilder<CompanyEntity> builder)
    {
        builder.HasKey(x => x.Id);

        builder.Property(x => x.Capital)
               .HasColumnType("decimal(18,2)");

        // L'adresse n'a pas de colonne propriétaire : la clé étrangère (AddressId) est portée
        // par le dossier.
        builder.HasOne(x => x.Address)
               .WithMany()
               .HasForeignKey("AddressId")
               .IsRequired(false);
    }
}
