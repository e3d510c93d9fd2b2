/*
 * Fetches, lists, saves and deletes home loans; the listing takes an optional employee id to
 * narrow it to one employee.
 */
using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Ports;

public interface IHomeLoanRepository
{
    /// <summary>
    /// The nullable result covers an id with no loan.
    /// </summary>
    Task<HomeLoan?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Les prêts — d'un salarié si on le précise.</summary>
    Task<IReadOnlyList<HomeLoan>> ListAsync(Guid? employeeId, CancellationToken cancellationToken = default);

    Task SaveAsync(HomeLoan loan, CancellationToken cancellationToken = default);
    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);
}
