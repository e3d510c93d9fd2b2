/*
 * Stores dated legal rate tables: fetch one by id, list them all, pick the one in force at a date,
 * and save.
 */
using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Ports;

public interface ILegalParametersRepository
{
    Task<LegalParameters?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Tous les barèmes.</summary>
    Task<IReadOnlyList<LegalParameters>> ListAsync(CancellationToken cancellationToken = default);

    /// <summary>Le barème en vigueur à une date.</summary>
    Task<LegalParameters?> GetApplicableAsync(DateTime date, CancellationToken cancellationToken = default);

    /// <summary>
    /// This interface offers no delete, so tables are written only through SaveAsync.
    /// </summary>
    Task SaveAsync(LegalParameters parameters, CancellationToken cancellationToken = default);
}
