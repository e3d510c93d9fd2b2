/*
 * Loads and saves exercices through EF Core, with reads limited to the current company from the
 * scope provider and mapped to domain objects without tracking. Lists come newest first by start
 * date. A date lookup picks an exercice whose start and end bound the given day. Saves upsert by
 * Id, commit, and then detach the entity.
 */
using Microsoft.EntityFrameworkCore;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Infrastructure.Mapping;

namespace QuadaNex.Infrastructure.Repositories;

public sealed class ExerciceRepository : IExerciceRepository
{
    private readonly QuadaNexDbContext _context;
    private readonly ICompanyScopeProvider _companyScope;

    public ExerciceRepository(QuadaNexDbContext context, ICompanyScopeProvider companyScope)
    {
        _context = context;
        _companyScope = companyScope;
    }

    public async Task<Exercice?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var companyId = _companyScope.CurrentCompanyId;
        // An id that exists under another company returns null, the same as an id that does not
        // exist.
        return (await _context.Exercices.AsNoTracking()
            .FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == id, cancellationToken))?.ToDomain();
    }

    public async Task<IReadOnlyList<Exercice>> ListAsync(CancellationToken cancellationToken = default)
    {
        var entities = await _context.Exercices
            .AsNoTracking()
            .Where(x => x.CompanyId == _companyScope.CurrentCompanyId)
            .OrderByDescending(x => x.StartDate)
            .ToListAsync(cancellationToken);
        // Materialises the mapped domain objects into a new collection, so a company with no
        // exercices gets an empty list rather than null.
        return [.. entities.Select(x => x.ToDomain())];
    }

    public async Task<Exercice?> GetByDateAsync(DateOnly date, CancellationToken cancellationToken = default)
    {
        // The DateOnly becomes that day at 00:00:00. An EndDate stored with a later time on the
        // same day still matches, but a StartDate later in that same day does not.
        var day = date.ToDateTime(TimeOnly.MinValue);
        // Exercice dont l'intervalle (StartDate/EndDate) contient la date,
        // le premier selon le statut.
        return (await _context.Exercices
            .AsNoTracking()
            .Where(x => x.CompanyId == _companyScope.CurrentCompanyId
                && x.StartDate <= day
                && x.EndDate >= day)
            .OrderBy(x => x.Status)
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false))?.ToDomain();
    }

    public async Task SaveAsync(Exercice exercice, CancellationToken cancellationToken = default)
    {
        var entity = exercice.ToEntity();
        // The existence check runs untracked, so it attaches no instance that could clash with the
        // one handed to Update.
        if (await _context.Exercices.AsNoTracking().AnyAsync(x => x.Id == entity.Id, cancellationToken))
        {
            _context.Exercices.Update(entity);
        }
        else
        {
            await _context.Exercices.AddAsync(entity, cancellationToken);
        }

        await _context.SaveChangesAsync(cancellationToken);
        // Detaching after the commit keeps the context free of this instance, so the next save of
        // the same Id starts from an empty tracker.
        _context.Entry(entity).State = EntityState.Detached;
    }
}
