/*
 * Keeps income tax payments, read one by id or all those of one exercice, and saved or deleted one
 * at a time.
 */
using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Ports;

public interface IIncomeTaxPaymentRepository
{
    Task<IncomeTaxPayment?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Les versements de l'exercice.</summary>
    Task<IReadOnlyList<IncomeTaxPayment>> ListByExerciceAsync(Guid exerciceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// SaveAsync takes the whole payment, while DeleteAsync takes only its id.
    /// </summary>
    Task SaveAsync(IncomeTaxPayment payment, CancellationToken cancellationToken = default);
    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);
}
