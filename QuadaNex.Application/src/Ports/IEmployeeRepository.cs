using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Ports;

public interface IEmployeeRepository
{
    /// <summary>
    /// Returns null when the id is unknown.
    /// </summary>
    Task<Employee?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Both filters are optional. A null text means no text filter.
    /// </summary>
    Task<IReadOnlyList<Employee>> ListAsync(bool activeOnly, string? text, CancellationToken cancellationToken = default);

    /// <summary>Même liste, une page à la fois.</summary>
    Task<(IReadOnlyList<Employee> Rows, int Total)> PageAsync(bool activeOnly, string? text,
        int skip, int take, string? tag = null, CancellationToken cancellationToken = default);

    /// <summary>Tous les libellés en usage dans l'entreprise.</summary>
    Task<IReadOnlyList<string>> ListTagsAsync(CancellationToken cancellationToken = default);

    /// <summary>Les salariés d'identifiants donnés.</summary>
    Task<IReadOnlyList<Employee>> ListByIdsAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks that an employee number is unique. exceptId leaves out the employee being edited, so
    /// saving them does not clash with their own number.
    /// </summary>
    Task<bool> NumberExistsAsync(string number, Guid? exceptId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Creates or updates an employee.
    /// </summary>
    Task SaveAsync(Employee employee, CancellationToken cancellationToken = default);
    /// <summary>
    /// Call HasPayslipsAsync first, because an employee with payslips should be kept.
    /// </summary>
    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Indique si le salarié a déjà des bulletins.</summary>
    Task<bool> HasPayslipsAsync(Guid id, CancellationToken cancellationToken = default);
}
