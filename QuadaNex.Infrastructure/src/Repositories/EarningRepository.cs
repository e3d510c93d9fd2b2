using Microsoft.EntityFrameworkCore;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Infrastructure.Mapping;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.Repositories;

public sealed class EarningRepository : IEarningRepository
{
    private readonly QuadaNexDbContext context;
    /// <summary>
    /// Supplies CurrentCompanyId, which the id lookups, the lists and the delete add to their
    /// filters.
    /// </summary>
    private readonly ICompanyScopeProvider companyScope;

    public EarningRepository(QuadaNexDbContext context, ICompanyScopeProvider companyScope)
    {
        this.context = context;
        this.companyScope = companyScope;
    }

    public async Task<Earning?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Returns null both when the id is unknown and when it belongs to another company.
        var entity = await context.Earnings.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id && x.CompanyId == companyScope.CurrentCompanyId, cancellationToken).ConfigureAwait(false);
        return entity is null ? null : entity.ToDomain();
    }

    public async Task<IReadOnlyList<Earning>> ListAsync(bool activeOnly, CancellationToken cancellationToken = default)
    {
        // With activeOnly false the IsActive test is skipped, so inactive earnings are included
        // too.
        var entities = await context.Earnings
            .AsNoTracking()
            .Where(x => x.CompanyId == companyScope.CurrentCompanyId && (!activeOnly || x.IsActive))
            .OrderBy(x => x.Code)
            .ToListAsync(cancellationToken).ConfigureAwait(false);
        return [.. entities.Select(static x => x.ToDomain())];
    }

    public async Task<IReadOnlyList<Earning>> ListByIdsAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken = default)
    {
        // Duplicate ids are dropped first; ids that match no row are absent from the result, so it
        // can be shorter than the input.
        var idList = ids.Distinct().ToList();
        var entities = await context.Earnings.AsNoTracking()
            .Where(x => x.CompanyId == companyScope.CurrentCompanyId && idList.Contains(x.Id))
            .ToListAsync(cancellationToken).ConfigureAwait(false);
        return [.. entities.Select(x => x.ToDomain())];
    }

    public async Task SaveAsync(Earning earning, CancellationToken cancellationToken = default)
    {
        var entity = earning.ToEntity();
        // Decides between update and insert by whether a row with this id is already stored.
        var exists = await context.Earnings.AsNoTracking().AnyAsync(x => x.Id == entity.Id, cancellationToken).ConfigureAwait(false);
        if (exists)
        {
            // Detaching an already tracked copy avoids a key conflict when Update attaches the new
            // instance with the same id.
            var tracked = context.Earnings.Local.FirstOrDefault(x => x.Id == entity.Id);
            if (tracked is not null)
            {
                context.Entry(tracked).State = EntityState.Detached;
            }

            context.Earnings.Update(entity);
        }
        else
        {
            await context.Earnings.AddAsync(entity, cancellationToken).ConfigureAwait(false);
        }

        await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Tracked query, since Remove needs an attached entity; an unknown or other-company id
        // makes the delete do nothing.
        var entity = await context.Earnings.FirstOrDefaultAsync(x => x.Id == id && x.CompanyId == companyScope.CurrentCompanyId, cancellationToken).ConfigureAwait(false);
        if (entity is null)
        {
            return;
        }

        context.Earnings.Remove(entity);
        await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    public Task<bool> IsUsedAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Usage is found by text search: the id's hyphenated string is matched anywhere inside
        // each payslip's InputsJson.
        var idText = id.ToString();
        // Check payslip inputs for usage.
        return context.Payslips.AnyAsync(p => p.InputsJson.Contains(idText), cancellationToken);
    }
}
