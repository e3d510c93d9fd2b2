/*
 * Computes the leave earned in one month from a LeaveRule and length of service, and a balance
 * from carried-over, earned and taken days.
 */
namespace QuadaNex.Domain.Payroll;

public static class LeaveCalculator
{
    public static decimal EarnedInMonth(LeaveRule rule, DateTime? hire, DateTime monthStart)
    {
        // Service is measured up to the day before the month starts.
        var years = ServiceLength.Years(hire, monthStart.AddDays(-1));
        var bonus = Math.Floor(years / 5m);
        // Example: 12 years gives 2 bonus steps, so DaysPerMonth 2 with 3 bonus days gives 2 +
        // 6/12 = 2.5, capped at MaxDaysPerYear/12.
        return Math.Min(
            rule.DaysPerMonth + bonus * rule.BonusDaysPerFiveYears / 12m,
            rule.MaxDaysPerYear / 12m);
    }

    public static decimal Balance(decimal carriedOver, decimal earned, decimal taken)
        => carriedOver + earned - taken;
}
