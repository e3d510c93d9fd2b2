/*
 * Finds exercices by id or by a date they cover, lists them all, and saves one at a time.
 */
using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Ports;

public interface IExerciceRepository
{
    /// <summary>
    /// The nullable result lets a caller handle an id with no exercice.
    /// </summary>
    Task<Exercice?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Exercice>> ListAsync(CancellationToken cancellationToken = default);

    /// <summary>L'exercice qui couvre une date.</summary>
    Task<Exercice?> GetByDateAsync(DateOnly date, CancellationToken cancellationToken = default);

    Task SaveAsync(Exercice exercice, CancellationToken cancellationToken = default);
}
