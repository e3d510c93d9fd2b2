using Microsoft.EntityFrameworkCore;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Infrastructure.Mapping;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.Repositories;

public sealed class IncomeTaxPaymentRepository : IIncomeTaxPaymentRepository
{
    private QuadaNexDbContext _context;
    private ICompanyScopeProvider _companyScope;

    public IncomeTaxPaymentRepository(QuadaNexDbContext context, ICompanyScopeProvider companyScope)
    {
        _context = context;
        _companyScope = companyScope;
    }

    public async Task<IncomeTaxPayment?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        IncomeTaxPaymentEntity? entity = await _context.IncomeTaxPayments.AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == id && x.CompanyId == _companyScope.CurrentCompanyId, cancellationToken).ConfigureAwait(false);
        return entity is null ? null : entity.ToDomain();
    }

    public async Task<IReadOnlyList<IncomeTaxPayment>> ListByExerciceAsync(
        Guid exerciceId,
        CancellationToken cancellationToken = default)
    {
        // Results are ordered by Month ascending; when nothing matches, an empty list is returned,
        // not null.
        List<IncomeTaxPaymentEntity> entities = await _context.IncomeTaxPayments.AsNoTracking()
            .Where(x => x.CompanyId == _companyScope.CurrentCompanyId && x.ExerciceId == exerciceId)
            .OrderBy(x => x.Month)
            .ToListAsync(cancellationToken).ConfigureAwait(false);

        return [.. entities.Select(x => x.ToDomain())];
    }

    public async Task SaveAsync(IncomeTaxPayment payment, CancellationToken cancellationToken = default)
    {
        IncomeTaxPaymentEntity entity = payment.ToEntity();
        // The existence check runs without tracking, so no second instance with the same key is
        // attached before Update attaches this one.
        if (await _context.IncomeTaxPayments.AsNoTracking().AnyAsync(x => x.Id == entity.Id, cancellationToken).ConfigureAwait(false))
        {
            _context.IncomeTaxPayments.Update(entity);
        }
        else
        {
            await _context.IncomeTaxPayments.AddAsync(entity, cancellationToken).ConfigureAwait(false);
        }

        await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // Detaching after the commit leaves no tracked copy, so a later save of the same id can
        // attach a fresh object.
        _context.Entry(entity).State = EntityState.Detached;
    }

    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // An unmatched id, including one owned by another company, removes and saves nothing.
        IncomeTaxPaymentEntity? entity = await _context.IncomeTaxPayments
            .FirstOrDefaultAsync(x => x.Id == id && x.CompanyId == _companyScope.CurrentCompanyId, cancellationToken).ConfigureAwait(false);
        if (entity is not null)
        {
            _context.IncomeTaxPayments.Remove(entity);
            await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
