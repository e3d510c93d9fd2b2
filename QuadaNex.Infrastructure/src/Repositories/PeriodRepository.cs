/*
 * Loads and saves accounting periods, converting between EF Core rows and domain objects through
 * EntityMappers. Reads use no-tracking queries, and the list is limited to the company given by
 * the scope provider. A single save goes through the batch path. That path picks insert or update
 * for each item, commits once, and then detaches what it wrote, so the shared context tracks no
 * period between calls.
 */
using Microsoft.EntityFrameworkCore;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Infrastructure.Mapping;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.Repositories;

/// <summary>
/// Implementation du port <see cref="IPeriodRepository"/> via Entity Framework.
/// </summary>
public sealed class PeriodRepository : IPeriodRepository
{
    private readonly QuadaNexDbContext _context;
    /// <summary>
    /// Supplies the company id that ListByExerciceAsync filters on; CurrentCompanyId is read inside
    /// the query lambda.
    /// </summary>
    private readonly ICompanyScopeProvider _companyScope;

    /// <summary>
    /// Initialise une nouvelle instance du <see cref="PeriodRepository"/>.
    /// </summary>
    /// <param name="context">Le contexte EF Core scopé à la requête courante.</param>
    /// <param name="companyScope">Provider de scope multi-tenant.</param>
    public PeriodRepository(QuadaNexDbContext context, ICompanyScopeProvider companyScope)
    {
        _context = context;
        _companyScope = companyScope;
    }

    /// <inheritdoc />
    public async Task<Period?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var entity = await _context.Periods
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == id, cancellationToken)
            .ConfigureAwait(false);
        return entity is null ? null : EntityMappers.ToDomain(entity);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<Period>> ListByExerciceAsync(
        Guid exerciceId, CancellationToken cancellationToken = default)
    {
        var entities = await _context.Periods
            .AsNoTracking()
            .Where(x => x.CompanyId == _companyScope.CurrentCompanyId && x.ExerciceId == exerciceId)
            .OrderBy(x => x.Sequence)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
        var list = new List<Period>();
        list.AddRange(entities.Select(EntityMappers.ToDomain));
        return list.AsReadOnly();
    }

    /// <inheritdoc />
    public Task SaveAsync(Period period, CancellationToken cancellationToken = default)
    {
        // Wraps the period in a one-element array so single and batch saves share the same
        // insert-or-update logic.
        return SaveRangeAsync(new[] { period }, cancellationToken);
    }

    /// <inheritdoc />
    public async Task SaveRangeAsync(IEnumerable<Period> periods, CancellationToken cancellationToken = default)
    {
        var saved = new List<PeriodEntity>();
        foreach (var period in periods)
        {
            var entity = EntityMappers.ToEntity(period);
            saved.Add(entity);
            // Runs one existence query per period. AsNoTracking keeps this check from attaching
            // another instance with the key that is about to be added or updated.
            var exists = await _context.Periods
                .AsNoTracking()
                .AnyAsync(x => x.Id == entity.Id, cancellationToken)
                .ConfigureAwait(false);
            if (exists)
            {
                _context.Periods.Update(entity);
            }
            else
            {
                await _context.Periods.AddAsync(entity, cancellationToken).ConfigureAwait(false);
            }
        }
        // A single SaveChangesAsync commits every added and updated period together.
        await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // Detaching the written entities stops the context from tracking them, so a later Update
        // with a new instance of the same id does not clash with a stale one.
        foreach (var entity in saved) _context.Entry(entity).State = EntityState.Detached;
    }
}
