/*
 * Reads, saves and deletes profiles over EF Core, converting rows to and from domain objects with
 * EntityMappers. Listing and the default lookup are limited to the company given by the scope
 * provider, while lookup by id and deletion go by id alone. SaveAsync picks insert or update by
 * checking whether the id exists, commits, then detaches the entity. IsUsedAsync reports whether
 * any contract refers to a profile.
 */
using Microsoft.EntityFrameworkCore;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Infrastructure.Mapping;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.Repositories;

/// <summary>
/// Implementation du port <see cref="IProfileRepository"/> via Entity Framework.
/// </summary>
public sealed class ProfileRepository : IProfileRepository
{
    private readonly QuadaNexDbContext _context;
    private readonly ICompanyScopeProvider _companyScope;

    /// <summary>
    /// Initialise une nouvelle instance du <see cref="ProfileRepository"/>.
    /// </summary>
    /// <param name="context">Le contexte EF Core scopé à la requête courante.</param>
    /// <param name="companyScope">Provider de scope multi-tenant.</param>
    public ProfileRepository(QuadaNexDbContext context, ICompanyScopeProvider companyScope)
    {
        _context = context;
        _companyScope = companyScope;
    }

    /// <inheritdoc />
    public async Task<Profile?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var entity = await _context.Profiles
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == id, cancellationToken)
            .ConfigureAwait(false);
        return entity is null ? null : EntityMappers.ToDomain(entity);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<Profile>> ListAsync(CancellationToken cancellationToken = default)
    {
        var entities = await _context.Profiles
            .AsNoTracking()
            .Where(x => x.CompanyId == _companyScope.CurrentCompanyId)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
        var list = new List<Profile>();
        list.AddRange(entities.Select(EntityMappers.ToDomain));
        return list.AsReadOnly();
    }

    /// <inheritdoc />
    public async Task<Profile?> GetDefaultAsync(CancellationToken cancellationToken = default)
    {
        var entity = await _context.Profiles
            .AsNoTracking()
            .FirstOrDefaultAsync(
                x => x.CompanyId == _companyScope.CurrentCompanyId && x.IsDefault,
                cancellationToken)
            .ConfigureAwait(false);
        return entity is null ? null : EntityMappers.ToDomain(entity);
    }

    /// <inheritdoc />
    public async Task SaveAsync(Profile profile, CancellationToken cancellationToken = default)
    {
        var entity = EntityMappers.ToEntity(profile);
        // The no-tracking existence check chooses between Update and Add, so the same call covers
        // new and existing profiles.
        var exists = await _context.Profiles
            .AsNoTracking()
            .AnyAsync(x => x.Id == entity.Id, cancellationToken)
            .ConfigureAwait(false);
        if (exists)
        {
            _context.Profiles.Update(entity);
        }
        else
        {
            await _context.Profiles.AddAsync(entity, cancellationToken).ConfigureAwait(false);
        }
        await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // Detached after the commit so the context keeps no tracked copy that would clash with a
        // later save of the same id.
        _context.Entry(entity).State = EntityState.Detached;
    }

    /// <inheritdoc />
    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // This query is tracked because the row is handed to Remove and then deleted by
        // SaveChangesAsync.
        var entity = await _context.Profiles.FirstOrDefaultAsync(x => x.Id == id, cancellationToken)
            .ConfigureAwait(false);
        if (entity is null)
        {
            // An unknown id is a silent no-op rather than an error.
            return;
        }
        _context.Profiles.Remove(entity);
        await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public Task<bool> IsUsedAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Returns true when at least one contract references the profile id. The query is not
        // limited by company, and DeleteAsync does not consult it.
        return _context.Contracts.AnyAsync(c => c.ProfileId == id, cancellationToken);
    }
}
