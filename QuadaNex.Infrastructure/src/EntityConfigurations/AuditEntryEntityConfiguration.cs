using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="AuditEntryEntity"/>.
/// </summary>
public sealed class AuditEntryEntityConfiguration : IEntityTypeConfiguration<AuditEntryEntity>
{
    public void Configure(EntityTypeBuilder<AuditEntryEntity> builder)
    {
        builder.HasKey(x => x.Id);

        // Les longueurs auxquelles AuditRepository tronque les textes.
        builder.Property(x => x.UserName)
               .HasMaxLength(100);

        builder.Property(x => x.Operation)
               .HasMaxLength(100);

        builder.Property(x => x.Action)
               .HasMaxLength(50);

        builder.Property(x => x.Reference)
               .HasMaxLength(200);
    }
}
