/*
 * Declares Id as the key of the legal parameters entity. No column gets an explicit type or
 * length, so EF Core conventions apply.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="LegalParametersEntity"/>.
/// </summary>
public sealed class LegalParametersEntityConfiguration : IEntityTypeConfiguration<LegalParametersEntity>
{
    public void Configure(EntityTypeBuilder<LegalParametersEntity> builder)
    {
        builder.HasKey(x => x.Id);
    }
}
