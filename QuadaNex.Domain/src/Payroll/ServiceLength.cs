namespace QuadaNex.Domain.Payroll;

/// <summary>
/// Seniority from the hiring date.
///
/// Counted in whole calendar months rather than by subtracting dates in
/// days, which miscounts around leap years and on the anniversary itself.
/// The result is in twelfths of a year.
/// </summary>
public static class ServiceLength
{
    /// <summary>Years worked at the end of the exercise, to the twelfth.</summary>
    public static decimal Years(DateTime? hire, DateTime end)
    {
        if (hire is not DateTime h || h.Date > end.Date)
            return 0m;

        // +1 day: someone hired July 1 and an exercise ending July 31
        // must count the month.
        var b = end.Date.AddDays(1);
        // Example: hired March 15, end-of-exercise April 13 gives b April 14, so 1 month less 1
        // for the day, 0 months.
        var months = (b.Year - h.Year) * 12 + b.Month - h.Month;
        if (b.Day < h.Day)
            months--;

        // Whole months over 12, so 18 months gives 1.5 years.
        return Math.Max(months, 0) / 12m;
    }

    /// <summary>
    /// Years as the industry clause counts them: anyone on the job part
    /// of a year takes the entitlement for the whole of it. Six months
    /// and one day count as one year.
    /// </summary>
    public static decimal WholeYearsStarted(DateTime? hire, DateTime end) =>
        Math.Ceiling(Years(hire, end));
}
