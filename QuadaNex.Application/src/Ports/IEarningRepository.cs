/*
 * Stores earning rubrics: lookup by id, full or active-only listing, batch lookup by a set of ids,
 * save, delete and a usage check.
 */
using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Ports;

public interface IEarningRepository
{
    Task<Earning?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Earning>> ListAsync(bool activeOnly, CancellationToken cancellationToken = default);

    /// <summary>Les rubriques d'identifiants donnés.</summary>
    Task<IReadOnlyList<Earning>> ListByIdsAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken = default);

    Task SaveAsync(Earning earning, CancellationToken cancellationToken = default);
    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Tells whether the earning is in use, which a caller can check before calling DeleteAsync.
    /// </summary>
    Task<bool> IsUsedAsync(Guid id, CancellationToken cancellationToken = default);
}
