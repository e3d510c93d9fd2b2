/*
 * Reads and writes the single beneficiaries record of an exercice through EF Core, with reads
 * limited to the company given by the scope provider. Reads run untracked and map the entity to
 * the domain type. Saves map the domain object to an entity, pick insert or update by checking its
 * Id in the database, commit, and then detach the entity.
 */
using Microsoft.EntityFrameworkCore;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Infrastructure.Mapping;

namespace QuadaNex.Infrastructure.Repositories;

/// <summary>
/// Dépôt EF Core des bénéficiaires (1:1 avec l'exercice).
/// </summary>
public sealed class ExerciceBeneficiariesRepository : IExerciceBeneficiariesRepository
{
    private QuadaNexDbContext _context;
    private ICompanyScopeProvider _companyScope;

    public ExerciceBeneficiariesRepository(QuadaNexDbContext context, ICompanyScopeProvider companyScope)
    {
        _context = context;
        _companyScope = companyScope;
    }

    public async Task<ExerciceBeneficiaries?> GetByExerciceAsync(Guid exerciceId, CancellationToken cancellationToken = default)
    {
        var companyId = _companyScope.CurrentCompanyId;
        // FirstOrDefaultAsync yields null when no row matches both the company and the exercice,
        // so the method returns null instead of throwing.
        var entity = await _context.ExerciceBeneficiaries
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.CompanyId == companyId && x.ExerciceId == exerciceId, cancellationToken)
            .ConfigureAwait(false);
        return entity?.ToDomain();
    }

    public async Task SaveAsync(ExerciceBeneficiaries beneficiaries, CancellationToken cancellationToken = default)
    {
        var entity = beneficiaries.ToEntity();

        // Upsert : on décide explicitement entre insertion et mise à jour.
        var exists = await _context.ExerciceBeneficiaries
            .AsNoTracking()
            .AnyAsync(x => x.Id == entity.Id, cancellationToken)
            .ConfigureAwait(false);

        if (exists)
        {
            _context.ExerciceBeneficiaries.Update(entity);
        }
        else
        {
            await _context.ExerciceBeneficiaries.AddAsync(entity, cancellationToken).ConfigureAwait(false);
        }

        await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // Detaching after the commit stops the context from tracking this instance, so a later
        // save of a fresh entity with the same Id can be attached by Update or Add without a key
        // conflict in the change tracker.
        _context.Entry(entity).State = EntityState.Detached;
    }
}
