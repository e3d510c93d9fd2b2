namespace QuadaNex.Domain.Payroll;

/// <summary>
/// Statutory severance rule, from data.
///
/// Banded rather than flat: each stretch of service takes its own number
/// of hours per year, so the total is summed band by band.
///
/// Damages for improper dismissal are counted in months per year of
/// service, up to a cap.
/// </summary>
public sealed record SeveranceRule(
    IReadOnlyList<SeveranceTier> Tiers,
    decimal DamagesMonthsPerYear,
    decimal DamagesCapMonths,
    decimal MinimumYears = 0.5m);

/// <summary>One stretch of service at a given rate.</summary>
public sealed record SeveranceTier(decimal? UpToYears, decimal HoursPerYear);
