using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="AddressEntity"/>.
/// </summary>
public sealed class AddressEntityTypeConfiguration : IEntityTypeConfiguration<AddressEntity>
{
    public void Configure(EntityTypeBuilder<AddressEntity> builder)
    {
        builder.HasKey(x => x.Id);
    }
}
