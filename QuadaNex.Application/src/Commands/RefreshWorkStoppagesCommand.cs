using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Recomputes the work situation of the employees that follow their own work
/// stoppages, at the given date (today when omitted).
/// </summary>
public sealed record RefreshWorkStoppagesCommand(DateTime? Today = null);

/// <summary>Re-aligns the work stoppages of the employees with their followed situation.</summary>
public sealed class RefreshWorkStoppagesCommandHandler : IHandler<RefreshWorkStoppagesCommand, int>
{
    private readonly IEmployeeRepository _employees;
    private readonly IAbsenceRepository _absences;

    /// <summary>Wires the handler over the employee and absence ports.</summary>
    public RefreshWorkStoppagesCommandHandler(IEmployeeRepository employees, IAbsenceRepository absences)
    {
        _employees = employees;
        _absences = absences;
    }

    /// <inheritdoc />
    public async Task<int> HandleAsync(
        RefreshWorkStoppagesCommand command,
        CancellationToken cancellationToken = default)
    {
        // Only the date part is kept, so a time of day passed in Today does not shift which
        // absences count as covering the day.
        DateTime day = (command.Today ?? DateTime.Today).Date;
        // The absences are read once for the whole day and grouped, instead of one query per
        // employee.
        IReadOnlyList<Employee> staff = await _employees.ListAsync(true, null, cancellationToken);
        IReadOnlyList<Absence> covering = await _absences.ListAsync(
            null, day, day, cancellationToken);
        // An employee with no absence on the day gets an empty sequence from the lookup, never a
        // missing key.
        ILookup<Guid, Absence> byEmployee = covering.ToLookup(a => a.EmployeeId);
        int moved = 0;
        foreach (Employee employee in staff)
        {
            // FollowStoppage returns false when the employee's situation already matches, so only
            // changed employees are saved and counted.
            if (!employee.FollowStoppage(
                    WorkStoppageSupport.SituationOn(byEmployee[employee.Id], day)))
            {
                continue;
            }
            await _employees.SaveAsync(employee, cancellationToken);
            moved++;
        }
        return moved;
    }
}
