/*
 * Declares Id as the key of the family-situation entity. Its link to the employee is configured
 * from the employee side, through EmployeeId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.EntityConfigurations;

/// <summary>
/// Mapping EF Core de l'entité <see cref="FamilySituationEntity"/>.
/// </summary>
public sealed class FamilySituationEntityConfiguration : IEntityTypeConfiguration<FamilySituationEntity>
{
    public void Configure(EntityTypeBuilder<FamilySituationEntity> builder)
    {
        builder.HasKey(x => x.Id);
    }
}
