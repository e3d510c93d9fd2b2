/*
 * Sets how user rows are stored through EF Core: column lengths, required fields, a uniqueness
 * rule on the normalized user name and the user's ownership of its access rows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

public sealed class UserEntityTypeConfiguration : IEntityTypeConfiguration<UserEntity>
{
    public void Configure(EntityTypeBuilder<UserEntity> builder)
    {
        builder.HasKey(x => x.Id);

        builder.Property(x => x.UserName)
               .HasMaxLength(150)
               .IsRequired();

        builder.Property(x => x.FullName)
               .HasMaxLength(200);

        builder.Property(x => x.Email)
               .HasMaxLength(254);

        builder.Property(x => x.Phone)
               .HasMaxLength(50);

        builder.Property(x => x.PasswordHash)
               .HasMaxLength(512)
               .IsRequired();

        builder.Property(x => x.NormalizedUserName)
               .HasMaxLength(150);

        // The filter leaves rows with a null normalized name out of the index, so several such
        // rows may exist, while each non-null value must be unique.
        builder.HasIndex(x => x.NormalizedUserName)
               .IsUnique()
               .HasFilter("[NormalizedUserName] IS NOT NULL");

        // WithOne() takes no argument, so access rows hold only UserId and have no navigation back
        // to the user; deleting a user deletes them too.
        builder.HasMany(x => x.Access)
               .WithOne()
               .HasForeignKey(x => x.UserId)
               .OnDelete(DeleteBehavior.Cascade);
    }
}
