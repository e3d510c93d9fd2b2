/*
 * Manages funds through EF Core for the current company from the scope provider. Reads are
 * untracked and mapped to domain objects, and listing can be restricted to active funds, ordered
 * by code. Saves upsert by Id after detaching any already tracked instance with the same key.
 * Deletion removes a row only when it belongs to the company. A fund counts as used when its id
 * appears in payslip input JSON text.
 */
using Microsoft.EntityFrameworkCore;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Infrastructure.Mapping;

namespace QuadaNex.Infrastructure.Repositories;

/// <summary>
/// Dépôt EF Core des fonds.
/// </summary>
public sealed class FundRepository : IFundRepository
{
    private QuadaNexDbContext _context;
    private ICompanyScopeProvider _companyScope;

    public FundRepository(QuadaNexDbContext context, ICompanyScopeProvider companyScope)
    {
        _context = context;
        _companyScope = companyScope;
    }

    public async Task<Fund?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var companyId = _companyScope.CurrentCompanyId;
        return (await _context.Funds.AsNoTracking()
            .FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == id, cancellationToken)
            .ConfigureAwait(false))?.ToDomain();
    }

    public async Task<IReadOnlyList<Fund>> ListAsync(bool activeOnly, CancellationToken cancellationToken = default)
    {
        var companyId = _companyScope.CurrentCompanyId;
        // When activeOnly is false, the second condition is always true and every company fund
        // passes; when it is true, only IsActive rows remain.
        var query = _context.Funds.AsNoTracking().Where(x => x.CompanyId == companyId
            && (!activeOnly || x.IsActive));
        var entities = await query.OrderBy(x => x.Code).ToListAsync(cancellationToken).ConfigureAwait(false);
        return [.. entities.Select(x => x.ToDomain())];
    }

    public async Task<IReadOnlyList<Fund>> ListByIdsAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken = default)
    {
        // Duplicates are dropped before the ids feed the Contains filter, which EF Core translates
        // into a set lookup. Ids with no row in the company are simply absent, so the result can
        // be shorter than the input and is not in input order.
        var idList = ids.Distinct().ToList();
        var companyId = _companyScope.CurrentCompanyId;
        var entities = await _context.Funds.AsNoTracking()
            .Where(x => x.CompanyId == companyId && idList.Contains(x.Id))
            .ToListAsync(cancellationToken).ConfigureAwait(false);
        return [.. entities.Select(x => x.ToDomain())];
    }

    public async Task SaveAsync(Fund fund, CancellationToken cancellationToken = default)
    {
        var entity = fund.ToEntity();

        // Local holds only instances this context already tracks. Detaching one with the same Id
        // keeps Update or Add from failing on a duplicate key in the change tracker. Unlike the
        // other upserts, the saved entity stays tracked after the commit.
        var tracked = _context.Funds.Local.FirstOrDefault(x => x.Id == entity.Id);
        if (tracked is not null)
        {
            _context.Entry(tracked).State = EntityState.Detached;
        }

        var exists = await _context.Funds.AsNoTracking()
            .AnyAsync(x => x.Id == entity.Id, cancellationToken).ConfigureAwait(false);
        if (exists)
        {
            _context.Funds.Update(entity);
        }
        else
        {
            await _context.Funds.AddAsync(entity, cancellationToken).ConfigureAwait(false);
        }

        await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var companyId = _companyScope.CurrentCompanyId;
        // This query is tracked because Remove needs an attached entity. A missing id or an id
        // from another company makes the call a silent no-op.
        var entity = await _context.Funds
            .FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == id, cancellationToken)
            .ConfigureAwait(false);
        if (entity is null)
        {
            return;
        }

        _context.Funds.Remove(entity);
        await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    public Task<bool> IsUsedAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Un fonds est utilisé dès qu'une fiche de paie le référence dans InputsJson.
        var marker = id.ToString();
        return _context.Payslips.AnyAsync(p => p.InputsJson.Contains(marker), cancellationToken);
    }
}
