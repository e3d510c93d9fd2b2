/*
 * Looks up, lists and saves companies, and gives the next code for a given prefix.
 */
using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Ports;

public interface ICompanyRepository
{
    /// <summary>
    /// The nullable result lets a caller handle an id that matches no company.
    /// </summary>
    Task<Company?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Company>> ListAsync(CancellationToken cancellationToken = default);
    Task SaveAsync(Company company, CancellationToken cancellationToken = default);

    /// <summary>Le code suivant pour ce préfixe.</summary>
    Task<string> NextCodeAsync(string prefix, CancellationToken cancellationToken = default);
}
