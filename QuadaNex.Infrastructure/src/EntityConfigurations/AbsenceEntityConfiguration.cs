using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="AbsenceEntity"/>.
/// </summary>
public sealed class AbsenceEntityConfiguration : IEntityTypeConfiguration<AbsenceEntity>
{
    public void Configure(EntityTypeBuilder<AbsenceEntity> builder)
    {
        builder.HasKey(x => x.Id);
    }
}
