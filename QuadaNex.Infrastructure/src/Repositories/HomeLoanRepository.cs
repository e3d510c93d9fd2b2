using Microsoft.EntityFrameworkCore;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Infrastructure.Mapping;

namespace QuadaNex.Infrastructure.Repositories;

/// <summary>
/// EF Core implementation of <see cref="IHomeLoanRepository"/>. Lookups, listings
/// and deletions are restricted to the current <see cref="ICompanyScopeProvider"/> value.
/// </summary>
public sealed class HomeLoanRepository : IHomeLoanRepository {
    private readonly QuadaNexDbContext context;
    private readonly ICompanyScopeProvider companyScope;

    public HomeLoanRepository(QuadaNexDbContext context, ICompanyScopeProvider companyScope) {
        this.context = context;
        this.companyScope = companyScope;
    }

    /// <summary>
    /// Returns null when no row has this id within the current company, including when the row
    /// belongs to another company.
    /// </summary>
    public async Task<HomeLoan> GetByIdAsync(Guid id, CancellationToken cancellationToken = default) {
        var entity = await context.HomeLoans
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == id && x.CompanyId == companyScope.CurrentCompanyId, cancellationToken)
            .ConfigureAwait(false);
        return entity?.ToDomain();
    }

    public async Task<IReadOnlyList<HomeLoan>> ListAsync(Guid? employeeId, CancellationToken cancellationToken = default) {
        var query = context.HomeLoans
            .AsNoTracking()
            .Where(x => x.CompanyId == companyScope.CurrentCompanyId);

        // This filter is added on top of the company filter, and either way the results are
        // ordered by first due date.
        if (employeeId.HasValue) query = query.Where(x => x.EmployeeId == employeeId.Value);

        var entities = await query
            .OrderBy(x => x.FirstDueDate)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        return [.. entities.Select(x => x.ToDomain())];
    }

    public async Task SaveAsync(HomeLoan loan, CancellationToken cancellationToken = default) {
        var entity = loan.ToEntity();

        // The existence check is untracked, so the Update or Add below attaches the only tracked
        // instance for this id.
        var existing = await context.HomeLoans
            .AsNoTracking()
            .AnyAsync(x => x.Id == entity.Id, cancellationToken)
            .ConfigureAwait(false);

        if (existing) context.HomeLoans.Update(entity);
        else await context.HomeLoans.AddAsync(entity, cancellationToken).ConfigureAwait(false);

        await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // After detaching, the context no longer tracks this instance, so a later save of the same
        // id can attach a fresh one.
        context.Entry(entity).State = EntityState.Detached;
    }

    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default) {
        var entity = await context.HomeLoans.FirstOrDefaultAsync(x => x.Id == id && x.CompanyId == companyScope.CurrentCompanyId, cancellationToken)
            .ConfigureAwait(false);
        // Deleting a missing id, or an id from another company, does nothing instead of failing.
        if (entity is null) return;
        context.HomeLoans.Remove(entity);
        await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }
}
