using QuadaNex.Domain.Entities;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Application.Ports;

public interface ILoanRepository
{
    /// <summary>
    /// Returns null when the id is unknown.
    /// </summary>
    Task<Loan?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// A null employeeId lists every loan.
    /// </summary>
    Task<IReadOnlyList<Loan>> ListAsync(Guid? employeeId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Creates or updates a loan.
    /// </summary>
    Task SaveAsync(Loan loan, CancellationToken cancellationToken = default);
    /// <summary>
    /// Deletes by id.
    /// </summary>
    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Montant déjà remboursé par prêt, hors un bulletin donné.</summary>
    Task<IReadOnlyDictionary<Guid, decimal>> RepaidAsync(IEnumerable<Guid> loanIds, Guid? exceptPayslipId, CancellationToken cancellationToken = default);

    /// <summary>Enregistre les remboursements portés par un bulletin.</summary>
    Task AddRepaymentsAsync(IEnumerable<LoanRepayment> repayments, CancellationToken cancellationToken = default);

    /// <summary>Retire les remboursements portés par un bulletin.</summary>
    Task RemoveRepaymentsAsync(Guid payslipId, CancellationToken cancellationToken = default);
}
