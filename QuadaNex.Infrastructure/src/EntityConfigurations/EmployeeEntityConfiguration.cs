using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="EmployeeEntity"/>.
/// </summary>
public sealed class EmployeeEntityConfiguration : IEntityTypeConfiguration<EmployeeEntity>
{
    public void Configure(EntityTypeBuilder<EmployeeEntity> builder)
    {
        builder.HasKey(x => x.Id);

        // Jeton de concurrence généré par la base à chaque écriture.
        builder.Property(x => x.Etag)
               .IsRowVersion();

        // Les lignes filles sont rattachées par leur colonne EmployeeId.
        builder.HasMany(x => x.Contracts)
               .WithOne()
               .HasForeignKey(x => x.EmployeeId);

        builder.HasMany(x => x.Salaries)
               .WithOne()
               .HasForeignKey(x => x.EmployeeId);

        builder.HasMany(x => x.Families)
               .WithOne()
               .HasForeignKey(x => x.EmployeeId);
    }
}
