/*
 * Stores funds in the same shape as the earning store: lookup by id, full or active-only listing,
 * batch lookup by ids, save, delete and a usage check.
 */
using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Ports;

public interface IFundRepository
{
    Task<Fund?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Fund>> ListAsync(bool activeOnly, CancellationToken cancellationToken = default);

    /// <summary>Les fonds d'identifiants donnés.</summary>
    Task<IReadOnlyList<Fund>> ListByIdsAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken = default);

    Task SaveAsync(Fund fund, CancellationToken cancellationToken = default);
    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Tells whether the fund is in use, which a caller can check before calling DeleteAsync.
    /// </summary>
    Task<bool> IsUsedAsync(Guid id, CancellationToken cancellationToken = default);
}
