/*
 * Declares Id as the key of the accounting settings entity and leaves every other column to EF
 * Core conventions, so column types and lengths follow the model's properties.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="AccountingSettingsEntity"/>.
/// </summary>
public sealed class AccountingSettingsEntityConfiguration : IEntityTypeConfiguration<AccountingSettingsEntity>
{
    public void Configure(EntityTypeBuilder<AccountingSettingsEntity> builder)
    {
        builder.HasKey(x => x.Id);
    }
}
