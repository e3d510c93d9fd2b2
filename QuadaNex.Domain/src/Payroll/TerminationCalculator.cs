using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Domain.Payroll;

/// <summary>
/// The contractual termination calculations, as pure functions over whole months
/// and days. Everything it needs is <b>passed in</b> — the salary base and the
/// rule's figures — so these functions are deterministic and trivially
/// fixture-checked.
/// </summary>
public static class TerminationCalculator
{
    /// <summary>
    /// The hours of indemnity for a seniority, by the bracketed rule: the
    /// first <see cref="SeveranceTier.UpToYears"/> years at one rate, each later band
    /// at its own. A tier with no ceiling takes whatever seniority remains.
    /// </summary>
    public static decimal SeveranceHours(decimal years, SeveranceRule rule)
    {
        // Tiers are walked in ascending ceiling order, with the uncapped tier last, since the band
        // arithmetic relies on each band starting at the previous ceiling.
        var hours = 0m;
        var previousCeiling = 0m;
        foreach (var tier in rule.Tiers.OrderBy(t => t.UpToYears ?? decimal.MaxValue))
        {
            var ceiling = tier.UpToYears ?? decimal.MaxValue;
            // Seniority already below this band's floor contributes nothing from it.
            if (years > previousCeiling)
            {
                // Example: tiers of 96 h up to 5 years and 144 h up to 10 years, with 7 years,
                // give 5×96 + 2×144 = 768 hours.
                hours += (Math.Min(years, ceiling) - previousCeiling) * tier.HoursPerYear;
            }

            previousCeiling = ceiling;
            // Stop once the seniority fits inside this band; later tiers cannot add hours.
            if (years <= ceiling)
            {
                break;
            }
        }

        return hours;
    }

    /// <summary>
    /// The severance indemnity: hours of indemnity converted through the hourly
    /// rate — <c>monthlySalary / hoursPerDay</c> / <c>daysPerMonth</c>. Zero below
    /// the rule's minimum seniority. The hours-per-day and days-per-month figures
    /// must be positive.
    /// </summary>
    public static decimal Severance(
        decimal years,
        decimal monthlySalary,
        decimal hoursPerDay,
        decimal daysPerMonth,
        SeveranceRule rule)
    {
        // These are divisors below, so zero or negative values are rejected rather than producing
        // a division error or a negative amount.
        if (hoursPerDay <= 0m || daysPerMonth <= 0m)
        {
            throw new DomainException("The calculation basis (hours per day, days per month) is required.");
        }

        // Below the minimum seniority nothing is due, even though the tiers would yield hours.
        if (years < rule.MinimumYears)
        {
            return 0m;
        }

        // Example: 6000 salary, 768 hours, 8 h/day, 26 days/month gives 6000 × 96 / 26 ≈ 22153.85.
        return Money.Round(monthlySalary * (SeveranceHours(years, rule) / hoursPerDay) / daysPerMonth);
    }

    /// <summary>
    /// The damages for unjustified dismissal: <c>DamagesMonthsPerYear</c> months of
    /// the last salary per year of service, capped at <c>DamagesCapMonths</c> months.
    /// </summary>
    public static decimal Damages(decimal years, decimal monthlySalary, SeveranceRule rule) =>
        Money.Round(Math.Min(rule.DamagesMonthsPerYear * years, rule.DamagesCapMonths) * monthlySalary);

    /// <summary>The notice indemnity: the whole months plus a day fraction of the monthly salary.</summary>
    public static decimal Notice(decimal months, decimal days, decimal monthlySalary, decimal daysPerMonth) =>
        Money.Round((months + days / daysPerMonth) * monthlySalary);

    /// <summary>The paid leave not taken, in days, at the daily part of the monthly rate.</summary>
    public static decimal LeavePayout(decimal balanceDays, decimal monthlySalary, decimal daysPerMonth) =>
        Money.Round(balanceDays * monthlySalary / daysPerMonth);
}

/// <summary>
/// The named totals a settlement is built from, so the taxable parts below are
/// derived in exactly one place rather than restated by every caller.
/// </summary>
public sealed record TerminationInput(
    decimal Notice,
    decimal LeavePayout,
    decimal Severance,
    decimal Damages,
    decimal? SeveranceExemptCap = null,
    decimal? DamagesExemptCap = null)
{
    /// <summary>The severance part above its exempt cap, subject to salary tax; zero
    /// when no cap is set.</summary>
    public decimal TaxableSeverance => SeveranceExemptCap is not { } exempt
        ? 0m
        : Math.Max(0m, Severance - exempt);

    /// <summary>See <see cref="TaxableSeverance"/>.</summary>
    public decimal TaxableDamages => DamagesExemptCap is not { } exempt
        ? 0m
        : Math.Max(0m, Damages - exempt);
}
