using Microsoft.EntityFrameworkCore;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Infrastructure.Mapping;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.Repositories;

/// <summary>EF Core implementation of <see cref="IReferenceItemRepository"/>, scoped to the active company.</summary>
/// <remarks>
/// <para>
/// Reference items are a shared lookup table (see
/// <see cref="QuadaNexDbContext.ReferenceItems"/>): a single table holding several
/// <see cref="ReferenceKind"/> groups. Listing therefore takes the kind as an optional
/// argument — the repository itself has no notion of which group it serves.
/// </para>
/// <para>
/// Reads and deletes only see rows of the active company (<see cref="ICompanyScopeProvider.CurrentCompanyId"/>).
/// Saved rows keep the company id they already carry.
/// </para>
/// </remarks>
public sealed class ReferenceItemRepository : IReferenceItemRepository
{
    private readonly QuadaNexDbContext context;
    private readonly ICompanyScopeProvider companyScope;

    /// <summary>Creates a new reference item repository.</summary>
    public ReferenceItemRepository(QuadaNexDbContext context, ICompanyScopeProvider companyScope)
    {
        this.context = context;
        this.companyScope = companyScope;
    }

    /// <inheritdoc />
    public async Task<ReferenceItem?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        ReferenceItemEntity? entity = await context.ReferenceItems
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == id && x.CompanyId == companyScope.CurrentCompanyId, cancellationToken)
            .ConfigureAwait(false);
        return entity is null ? null : EntityMappers.ToDomain(entity);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ReferenceItem>> ListAsync(ReferenceKind? kind, CancellationToken cancellationToken = default)
    {
        IQueryable<ReferenceItemEntity> query = context.ReferenceItems
            .AsNoTracking()
            .Where(x => x.CompanyId == companyScope.CurrentCompanyId);

        if (kind.HasValue)
        {
            // Copying the value into a local lets the query filter on a plain enum value instead
            // of reading the nullable argument inside the expression.
            ReferenceKind k = kind.Value;
            // Compare against the int-backed column as an integer.
            query = query.Where(x => x.Kind == (int)k);
        }

        List<ReferenceItemEntity> entities = await query.ToListAsync(cancellationToken).ConfigureAwait(false);
        var items = new List<ReferenceItem>();
        items.AddRange(entities.Select(x => EntityMappers.ToDomain(x)));
        // Callers get a read-only view; an empty result yields an empty list, never null.
        return items.AsReadOnly();
    }

    /// <inheritdoc />
    public async Task SaveAsync(ReferenceItem item, CancellationToken cancellationToken = default)
    {
        ReferenceItemEntity entity = EntityMappers.ToEntity(item);

        // The existence probe is untracked so it doesn't attach a second instance with the same
        // key, which would make the Update below throw.
        if (await context.ReferenceItems.AsNoTracking().AnyAsync(x => x.Id == entity.Id, cancellationToken).ConfigureAwait(false))
        {
            // Update marks every column modified, so the mapped entity must carry the full row,
            // including its company id.
            context.ReferenceItems.Update(entity);
        }
        else
        {
            await context.ReferenceItems.AddAsync(entity, cancellationToken).ConfigureAwait(false);
        }

        await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // Detaching stops the context from holding this instance, so a later save of the same id
        // can attach a freshly mapped one without a tracking conflict.
        context.Entry(entity).State = EntityState.Detached;
    }

    /// <inheritdoc />
    public async Task SaveManyAsync(IEnumerable<ReferenceItem> items, CancellationToken cancellationToken = default)
    {
        // Insert-only: existing rows are not updated.
        List<ReferenceItemEntity> entities = items.Select(i => EntityMappers.ToEntity(i)).ToList();
        // An empty batch returns early and costs no database round trip.
        if (entities.Count == 0)
        {
            return;
        }

        await context.ReferenceItems.AddRangeAsync(entities, cancellationToken).ConfigureAwait(false);
        await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        foreach (ReferenceItemEntity entity in entities)
        {
            // Detached for the same reason as in SaveAsync, so later saves of these ids start from
            // a clean context.
            context.Entry(entity).State = EntityState.Detached;
        }
    }

    /// <inheritdoc />
    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // This lookup stays tracked because Remove needs a tracked instance to delete.
        ReferenceItemEntity? entity = await context.ReferenceItems
            .FirstOrDefaultAsync(x => x.Id == id && x.CompanyId == companyScope.CurrentCompanyId, cancellationToken)
            .ConfigureAwait(false);
        // An unknown id, or an id belonging to another company, is a silent no-op.
        if (entity is null)
        {
            return;
        }

        context.ReferenceItems.Remove(entity);
        await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }
}
