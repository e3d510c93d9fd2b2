/*
 * Declares Id as the key of the numbering policy entity and configures nothing else, so every
 * other column follows EF Core conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="NumberingPolicyEntity"/>.
/// </summary>
public sealed class NumberingPolicyEntityTypeConfiguration : IEntityTypeConfiguration<NumberingPolicyEntity>
{
    public void Configure(EntityTypeBuilder<NumberingPolicyEntity> builder)
    {
        builder.HasKey(x => x.Id);
    }
}
