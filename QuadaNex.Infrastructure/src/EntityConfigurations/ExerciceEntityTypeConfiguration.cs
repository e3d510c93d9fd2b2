using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="ExerciceEntity"/>.
/// </summary>
public sealed class ExerciceEntityTypeConfiguration : IEntityTypeConfiguration<ExerciceEntity>
{
    public void Configure(EntityTypeBuilder<ExerciceEntity> builder)
    {
        builder.HasKey(x => x.Id);
    }
}
