using Microsoft.EntityFrameworkCore;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Infrastructure.Mapping;

namespace QuadaNex.Infrastructure.Repositories;

public sealed class LegalParametersRepository : ILegalParametersRepository
{
    private readonly QuadaNexDbContext _context;

    public LegalParametersRepository(QuadaNexDbContext context)
    {
        _context = context;
    }

    public async Task<LegalParameters?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var entity = await _context.LegalParameters.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id,
            cancellationToken).ConfigureAwait(false);
        return entity?.ToDomain();
    }

    public async Task<IReadOnlyList<LegalParameters>> ListAsync(CancellationToken cancellationToken = default)
    {
        var entities = await _context.LegalParameters.AsNoTracking().OrderByDescending(x => x.ValidFrom)
            .ToListAsync(cancellationToken).ConfigureAwait(false);
        return entities.Select(x => x.ToDomain()).ToList().AsReadOnly();
    }

    public async Task<LegalParameters?> GetApplicableAsync(DateTime date, CancellationToken cancellationToken = default)
    {
        // Truncating to midnight lets a record still match on its ValidTo day when the given date
        // carries a time such as 14:30.
        var day = date.Date;
        // A null ValidTo means open-ended; if ranges overlap, the latest ValidFrom wins.
        var entity = await _context.LegalParameters.AsNoTracking()
            .Where(x => x.ValidFrom <= day && (x.ValidTo == null || x.ValidTo >= day))
            .OrderByDescending(x => x.ValidFrom)
            .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
        return entity?.ToDomain();
    }

    public async Task SaveAsync(LegalParameters parameters, CancellationToken cancellationToken = default)
    {
        var entity = parameters.ToEntity();
        // This check chooses Update or Add, and AsNoTracking keeps it from attaching a second
        // instance with the same key.
        var exists = await _context.LegalParameters.AsNoTracking().AnyAsync(x => x.Id == entity.Id, cancellationToken)
            .ConfigureAwait(false);
        if (exists)
        {
            _context.LegalParameters.Update(entity);
        }
        else
        {
            await _context.LegalParameters.AddAsync(entity, cancellationToken).ConfigureAwait(false);
        }

        await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // Detaching lets a later save of the same Id attach its new instance without a key clash.
        _context.Entry(entity).State = EntityState.Detached;
    }
}
