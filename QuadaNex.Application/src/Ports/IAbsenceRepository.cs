using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Ports;

public interface IAbsenceRepository
{
    /// <summary>
    /// Returns null when the id is unknown.
    /// </summary>
    Task<Absence?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Les absences — d'un salarié ou d'une fourchette de dates au besoin.</summary>
    Task<IReadOnlyList<Absence>> ListAsync(Guid? employeeId, DateTime? from, DateTime? to, CancellationToken cancellationToken = default);

    /// <summary>Crée ou met à jour une absence.</summary>
    Task SaveAsync(Absence absence, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes by id only.
    /// </summary>
    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);
}
