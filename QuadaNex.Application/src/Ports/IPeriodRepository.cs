/*
 * Reads payroll periods by id or by exercice, and saves them either one at a time or several in a
 * single call.
 */
using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Ports;

public interface IPeriodRepository
{
    Task<Period?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Lists every period that belongs to the given exercice.
    /// </summary>
    Task<IReadOnlyList<Period>> ListByExerciceAsync(Guid exerciceId, CancellationToken cancellationToken = default);
    Task SaveAsync(Period period, CancellationToken cancellationToken = default);

    /// <summary>Enregistre plusieurs périodes à la fois.</summary>
    Task SaveRangeAsync(IEnumerable<Period> periods, CancellationToken cancellationToken = default);
}
