/*
 * Reads, saves and deletes public holidays through an EF Core context, converting between database
 * rows and domain objects with EntityMappers. Reads and deletes are limited to the company the
 * scope provider reports when each query runs. Reads use no tracking, and saves detach the entity
 * afterwards.
 */
using Microsoft.EntityFrameworkCore;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Infrastructure.Mapping;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.Repositories;

public sealed class PublicHolidayRepository : IPublicHolidayRepository
{
    private readonly QuadaNexDbContext _dbContext;
    private readonly ICompanyScopeProvider _companyScope;
    public PublicHolidayRepository(QuadaNexDbContext context, ICompanyScopeProvider companyScope)
    {
        _dbContext = context;
        _companyScope = companyScope;
    }
    public async Task<PublicHoliday?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var entity = await _dbContext.PublicHolidays
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == id && x.CompanyId == _companyScope.CurrentCompanyId, cancellationToken)
            .ConfigureAwait(false);
        // A missing row, or one belonging to another company, yields null rather than an
        // exception.
        return entity is null ? null : EntityMappers.ToDomain(entity);
    }
    public async Task<IReadOnlyList<PublicHoliday>> ListAsync(DateTime? from, DateTime? to, CancellationToken cancellationToken = default)
    {
        var query = _dbContext.PublicHolidays
            .AsNoTracking()
            .Where(x => x.CompanyId == _companyScope.CurrentCompanyId);
        // The bounds keep holidays overlapping the range and ignore time of day: with from at 10
        // March 14:00, a holiday running 8 to 12 March is kept.
        if (from.HasValue)
        {
            var start = from.Value;
            query = query.Where(x => x.EndDate >= start.Date);
        }
        // A null bound leaves that side open, so two nulls return every holiday of the current
        // company.
        if (to.HasValue)
        {
            var end = to.Value;
            query = query.Where(x => x.StartDate <= end.Date);
        }
        var entities = await query
            .OrderBy(x => x.StartDate)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
        var result = new List<PublicHoliday>();
        result.AddRange(entities.Select(EntityMappers.ToDomain));
        return result.AsReadOnly();
    }
    public async Task SaveAsync(PublicHoliday holiday, CancellationToken cancellationToken = default)
    {
        var entity = EntityMappers.ToEntity(holiday);
        // Whether the Id already exists decides between update and insert.
        if (await _dbContext.PublicHolidays.AsNoTracking().AnyAsync(x => x.Id == entity.Id, cancellationToken).ConfigureAwait(false))
        {
            _dbContext.PublicHolidays.Update(entity);
        }
        else
        {
            await _dbContext.PublicHolidays.AddAsync(entity, cancellationToken).ConfigureAwait(false);
        }
        await _dbContext.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // Detaching lets a later call on this context attach another instance with the same Id
        // without a tracking conflict.
        _dbContext.Entry(entity).State = EntityState.Detached;
    }
    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var entity = await _dbContext.PublicHolidays
            .FirstOrDefaultAsync(x => x.Id == id && x.CompanyId == _companyScope.CurrentCompanyId, cancellationToken)
            .ConfigureAwait(false);
        // An Id that is absent or outside the current company is ignored without saving.
        if (entity is null)
        {
            return;
        }
        _dbContext.PublicHolidays.Remove(entity);
        await _dbContext.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }
}
