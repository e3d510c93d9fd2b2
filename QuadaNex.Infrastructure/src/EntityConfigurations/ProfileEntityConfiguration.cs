/*
 * Maps profiles for EF Core with Id as the key, and stores the per-month and per-day figures as
 * decimal(18,2).
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="ProfileEntity"/>.
/// </summary>
public sealed class ProfileEntityConfiguration : IEntityTypeConfiguration<ProfileEntity>
{
    public void Configure(EntityTypeBuilder<ProfileEntity> builder)
    {
        builder.HasKey(x => x.Id);

        // Two decimals keep a value such as 21.67 days whole, but a third decimal is not kept.
        builder.Property(x => x.DaysPerMonth)
               .HasColumnType("decimal(18,2)");

        builder.Property(x => x.HoursPerDay)
               .HasColumnType("decimal(18,2)");
    }
}
