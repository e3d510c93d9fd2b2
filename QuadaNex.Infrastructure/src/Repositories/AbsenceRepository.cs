/*
 * Reads and writes absences through the EF Core context, mapping entities to domain Absence
 * objects and back. Reads and deletes only see the company given by the scope provider. A save
 * inserts or updates depending on whether the Id exists, then detaches the entity so no tracked
 * copy remains between calls.
 */
using Microsoft.EntityFrameworkCore;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Infrastructure.Mapping;

namespace QuadaNex.Infrastructure.Repositories;

public sealed class AbsenceRepository : IAbsenceRepository
{
    private readonly QuadaNexDbContext _context;
    private readonly ICompanyScopeProvider _companyScope;

    public AbsenceRepository(QuadaNexDbContext context, ICompanyScopeProvider companyScope)
    {
        _context = context;
        _companyScope = companyScope;
    }

    public async Task<Absence?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Returns null both when the Id is unknown and when it belongs to another company.
        var entity = await _context.Absences
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == id && x.CompanyId == _companyScope.CurrentCompanyId, cancellationToken)
            .ConfigureAwait(false);

        return entity is null ? null : entity.ToDomain();
    }

    public async Task<IReadOnlyList<Absence>> ListAsync(Guid? employeeId, DateTime? from, DateTime? to, CancellationToken cancellationToken = default)
    {
        var query = _context.Absences
            .AsNoTracking()
            .Where(x => x.CompanyId == _companyScope.CurrentCompanyId);

        if (employeeId is Guid id)
            query = query.Where(x => x.EmployeeId == id);
        // Together with the next filter this keeps absences that overlap the day range, because
        // Date drops the time. An absence ending on the from day still matches.
        if (from is DateTime start)
            query = query.Where(x => x.EndDate >= start.Date);
        if (to is DateTime end)
            query = query.Where(x => x.StartDate <= end.Date);

        var entities = await query
            .OrderBy(x => x.StartDate)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        return [.. entities.Select(x => x.ToDomain())];
    }

    public async Task SaveAsync(Absence absence, CancellationToken cancellationToken = default)
    {
        var entity = absence.ToEntity();
        // Checks the Id without tracking, so no tracked instance is created that would clash with
        // the entity passed to Update.
        var exists = await _context.Absences.AsNoTracking().AnyAsync(x => x.Id == entity.Id, cancellationToken).ConfigureAwait(false);
        if (exists)
        {
            _context.Absences.Update(entity);
        }
        else
        {
            await _context.Absences.AddAsync(entity, cancellationToken).ConfigureAwait(false);
        }

        await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // Detaching lets a later save of the same Id reach Update or AddAsync without a tracking
        // conflict.
        _context.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Detached;
    }

    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Loaded with tracking so Remove works on this instance. A missing or other-company Id
        // returns without error.
        var entity = await _context.Absences.FirstOrDefaultAsync(x => x.Id == id && x.CompanyId == _companyScope.CurrentCompanyId, cancellationToken).ConfigureAwait(false);
        if (entity is null)
            return;

        _context.Absences.Remove(entity);
        await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }
}
