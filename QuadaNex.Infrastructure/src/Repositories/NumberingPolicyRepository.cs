using Microsoft.EntityFrameworkCore;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Infrastructure.Mapping;

namespace QuadaNex.Infrastructure.Repositories;

/// <summary>
/// EF Core implementation of <see cref="INumberingPolicyRepository"/>.
/// Tenant‑scoped via <see cref="ICompanyScopeProvider"/>.
/// </summary>
public sealed class NumberingPolicyRepository : INumberingPolicyRepository
{
    private readonly QuadaNexDbContext _context;
    private readonly ICompanyScopeProvider _companyScope;

    public NumberingPolicyRepository(QuadaNexDbContext context, ICompanyScopeProvider companyScope)
    {
        _context = context;
        _companyScope = companyScope;
    }

    /// <inheritdoc/>
    public async Task<NumberingPolicy?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Lookup by id adds no company condition of its own, unlike the other reads; the context's
        // company query filter still limits it to the current company.
        var entity = await _context.NumberingPolicies
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == id, cancellationToken);

        return entity is null ? null : entity.ToDomain();
    }

    /// <inheritdoc/>
    public async Task<NumberingPolicy?> GetByDocumentTypeAsync(
        NumberingType documentType,
        CancellationToken cancellationToken = default)
    {
        // The enum is cast to int to match the entity's field; with no ordering, any of several
        // matching rows could be returned.
        var entity = await _context.NumberingPolicies
            .AsNoTracking()
            .FirstOrDefaultAsync(
                x => x.CompanyId == _companyScope.CurrentCompanyId
                    && x.DocumentType == (int)documentType,
                cancellationToken);

        return entity is null ? null : entity.ToDomain();
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyList<NumberingPolicy>> ListAsync(
        CancellationToken cancellationToken = default)
    {
        var entities = await _context.NumberingPolicies
            .AsNoTracking()
            .Where(x => x.CompanyId == _companyScope.CurrentCompanyId)
            .ToListAsync(cancellationToken);

        // Yields an empty read-only list when the company has no policies.
        var result = new List<NumberingPolicy>();
        result.AddRange(entities.Select(x => x.ToDomain()));
        return result.AsReadOnly();
    }

    /// <inheritdoc/>
    public async Task SaveAsync(
        NumberingPolicy policy,
        CancellationToken cancellationToken = default)
    {
        var entity = policy.ToEntity();

        // The check runs untracked so no instance with this key is tracked, which would make the
        // Update below fail with a tracking conflict.
        var existing = await _context.NumberingPolicies
            .AsNoTracking()
            .AnyAsync(x => x.Id == entity.Id, cancellationToken);

        // Update writes every mapped column of the passed policy instead of merging with the
        // stored row.
        if (existing)
            _context.NumberingPolicies.Update(entity);
        else
            await _context.NumberingPolicies.AddAsync(entity, cancellationToken);

        await _context.SaveChangesAsync(cancellationToken);
        // Detaching lets a later SaveAsync for the same id on this context attach a fresh entity
        // without a key conflict.
        _context.Entry(entity).State = EntityState.Detached;
    }
}
