/*
 * Maps public holidays for EF Core with Id as the only configured key; every other column follows
 * EF Core's default conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="PublicHolidayEntity"/>.
/// </summary>
public sealed class PublicHolidayEntityConfiguration : IEntityTypeConfiguration<PublicHolidayEntity>
{
    public void Configure(EntityTypeBuilder<PublicHolidayEntity> builder)
    {
        builder.HasKey(x => x.Id);
    }
}
