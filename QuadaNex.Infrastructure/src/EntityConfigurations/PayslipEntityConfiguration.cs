using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="PayslipEntity"/>.
/// </summary>
public sealed class PayslipEntityConfiguration : IEntityTypeConfiguration<PayslipEntity>
{
    public void Configure(EntityTypeBuilder<PayslipEntity> builder)
    {
        builder.HasKey(x => x.Id);

        // Tous les montants du bulletin sont en décimal à deux chiffres.
        foreach (var property in builder.Metadata.GetDeclaredProperties().Where(p => p.ClrType == typeof(decimal)).ToList())
        {
            builder.Property(property.Name)
                   .HasColumnType("decimal(18,2)");
        }

        // Un brouillon n'a pas encore de résultat, donc pas d'instantané.
        builder.Property(x => x.SnapshotJson)
               .IsRequired(false);

        // Jeton de concurrence généré par la base à chaque écriture.
        builder.Property(x => x.Etag)
               .IsRowVersion();

        // Les lignes sont rattachées par leur colonne PayslipId.
        builder.HasMany(x => x.Lines)
               .WithOne()
               .HasForeignKey(x => x.PayslipId);

        // Un seul bulletin par salarié, période et quinzaine.
        builder.HasIndex(x => new { x.EmployeeId, x.PeriodId, x.Fortnight })
               .IsUnique();
    }
}
