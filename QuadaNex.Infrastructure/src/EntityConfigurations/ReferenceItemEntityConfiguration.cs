/*
 * Maps reference items for EF Core with Id as the only configured key; every other column follows
 * EF Core's default conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="ReferenceItemEntity"/>.
/// </summary>
public sealed class ReferenceItemEntityConfiguration : IEntityTypeConfiguration<ReferenceItemEntity>
{
    public void Configure(EntityTypeBuilder<ReferenceItemEntity> builder)
    {
        builder.HasKey(x => x.Id);
    }
}
