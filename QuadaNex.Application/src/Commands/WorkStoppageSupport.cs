using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Helpers shared by the commands that declare an event with repercussions, to resolve
/// the situation an absence implies and to keep the employee attached to it.
/// </summary>
public static class WorkStoppageSupport
{
    /// <summary>Resolves the situation implied by the absences covering a day.</summary>
    /// <param name="absences">The employee's absences.</param>
    /// <param name="day">The day to consider.</param>
    /// <returns>The situation, or <c>null</c> if no absence covers the day.</returns>
    public static EmployeeSituation? SituationOn(IEnumerable<Absence> absences, DateTime day)
    {
        // Both bounds are inclusive and compared by date only, so an absence ending on the day
        // still covers it whatever its time of day.
        var types = absences.Where(a => a.StartDate.Date <= day.Date && a.EndDate.Date >= day.Date).Select(a => a.Type).ToList();
        // Checks run in priority order: occupational leave wins over sickness, and sickness over
        // maternity, when several absences overlap the day.
        if (types.Contains(AbsenceType.WorkAccident))
        {
            return EmployeeSituation.WorkAccident;
        }
        if (types.Contains(AbsenceType.Sickness))
        {
            return EmployeeSituation.Sickness;
        }
        if (types.Contains(AbsenceType.Maternity))
        {
            return EmployeeSituation.Maternity;
        }
        return null;
    }

    /// <summary>Recomputes the employee situation from his current absences.</summary>
    public static async Task FollowAsync(
        Guid employeeId,
        IAbsenceRepository absences,
        IEmployeeRepository employees,
        CancellationToken cancellationToken)
    {
        var employee = await employees.GetByIdAsync(employeeId, cancellationToken);
        if (employee is null)
        {
            // An unknown employee is ignored silently rather than raising an error.
            return;
        }
        var registered = await absences.ListAsync(employeeId, null, null, cancellationToken);
        // All absences are listed without a date filter and evaluated for today; the employee is
        // saved only when FollowStoppage reports a change.
        if (employee.FollowStoppage(SituationOn(registered, DateTime.Today)))
        {
            await employees.SaveAsync(employee, cancellationToken);
        }
    }
}
