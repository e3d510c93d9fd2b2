using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;
using QuadaNex.Domain.ValueObjects;
using Period = QuadaNex.Domain.Entities.Period;

namespace QuadaNex.Application.Commands;

/// <summary>
/// How leave is computed: the earned credit is accrued month by month from
/// the hire date under the applicable legal rule; the taken side reads the
/// enjoyments; what is brought in comes from the recorded opening.
/// </summary>
internal static class LeaveSupport
{
    /// <summary>The earned credit accrued over a fold of exercice months.</summary>
    public static async Task<decimal> EarnedAsync(
        ILegalParametersRepository legal, Employee employee, IEnumerable<Period> months,
        CancellationToken cancellationToken)
    {
        var earned = 0m;
        foreach (var period in months)
        {
            // The rule is looked up at each month's end date, so a change in the legal parameters
            // takes effect from the first month ending after it. A month with no applicable rule
            // adds nothing.
            var rule = (await legal.GetApplicableAsync(period.EndDate, cancellationToken))?.Content.Leave;
            if (rule is not null)
                earned += LeaveCalculator.EarnedInMonth(rule, employee.HireDate, period.StartDate);
        }
        return earned;
    }

    /// <summary>The working week under which the employee's enjoyments are counted.</summary>
    public static IReadOnlyList<DayStatus> WorkingWeek(
        Employee employee, Exercice exercice,
        IReadOnlyDictionary<Guid, Profile> profiles, Profile defaultProfile)
    {
        // The contract at the exercice end is preferred, falling back to the one at its start.
        // With no contract, or a profile missing from the map, the default profile's week applies.
        var contract = employee.ContractOn(exercice.EndDate) ?? employee.ContractOn(exercice.StartDate);
        return (contract is not null && profiles.GetValueOrDefault(contract.ProfileId) is { } profile
            ? profile : defaultProfile).WorkingWeek;
    }

    /// <summary>The rights the enjoyments taken in a window amount to.</summary>
    public static decimal Taken(
        IEnumerable<Absence> absences, IReadOnlyList<DayStatus> week,
        IReadOnlyList<PublicHoliday> holidays, DateTime from, DateTime to)
        => absences.Where(a => a.Type == AbsenceType.PaidLeave)
                   .Sum(a => AbsenceCalculator.Days(a, week, holidays, from, to));

    /// <summary>
    /// What is brought into the exercice: the recorded opening when its date
    /// falls within the exercice, otherwise the computed figure.
    /// </summary>
    public static decimal CarriedInto(Employee employee, Exercice exercice, decimal computed)
    {
        // A recorded opening replaces the computed figure only when its date lies within the
        // exercice bounds, both inclusive and compared by date alone.
        if (employee.LeaveOpening is
            { From: var from, Days: var days } opening && from.Date >= exercice.StartDate.Date && from.Date <= exercice.EndDate.Date)
            return days;

        return computed;
    }

    /// <summary>
    /// Two decimals, with midpoints away from zero: 2.345 becomes 2.35 and -2.345 becomes -2.35.
    /// </summary>
    public static decimal Round(decimal days) => Math.Round(days, 2, MidpointRounding.AwayFromZero);
}
