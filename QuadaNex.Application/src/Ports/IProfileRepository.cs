using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Ports;

/// <summary>
/// Fetches and stores the employee profile sheets.
/// </summary>
public interface IProfileRepository
{
    /// <summary>
    /// Returns null when the id is unknown.
    /// </summary>
    Task<Profile?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// All profiles of the company.
    /// </summary>
    Task<IReadOnlyList<Profile>> ListAsync(CancellationToken cancellationToken = default);

    /// <summary>La fiche proposée par défaut à la création d'un salarié.</summary>
    Task<Profile?> GetDefaultAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates or updates a profile.
    /// </summary>
    Task SaveAsync(Profile profile, CancellationToken cancellationToken = default);
    /// <summary>
    /// Call IsUsedAsync first.
    /// </summary>
    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Indique si des salariés utilisent la fiche.</summary>
    Task<bool> IsUsedAsync(Guid id, CancellationToken cancellationToken = default);
}
