namespace QuadaNex.Domain.ValueObjects;

/// <summary>
/// An employee's CIMR (Caisse Interprofessionnelle Marocaine de Retraites) affiliation —
/// the supplementary pension fund contributed by employer and employee.
/// Immutable value object forming the list spanned by <c>Employee.Cimrs</c> (one row per salary band).
/// </summary>
/// <param name="MemberNumber">Employee's CIMR-issued identifier.</param>
/// <param name="Category">Employer-declared contribution category — a CIMR status code, not a free number.</param>
/// <param name="Rate">
/// Contribution percentage for this salary band, expressed on a 0–100 scale (e.g. 3.0 = 3%).
/// Expected to be one of <see cref="AllowedRates"/> — CIMR rates are a closed set, never free.
/// </param>
/// <param name="AffiliationDate">Date at which this salary band took effect.</param>
public sealed record CimrAffiliation(
    string MemberNumber,
    int Category,
    decimal Rate,
    DateTime AffiliationDate,
    /// <summary>
    /// Whether the employee's salary exceeds the CNSS ceiling, and the declaration must be split
    /// across both employer accounts (base up to the ceiling, excess above it). Declarative
    /// version-1 scope — true amount computation on both sides is deferred, exactly like CNSS.
    /// </summary>
    bool SplitAtCnssCeiling = false)
{
    /// <summary>
    /// The CIMR's ARES declaration format reserves 9 positions for the member number — a longer
    /// number cannot be written into the declaration file.
    /// Exposed as a constant so the frontend shows the same limit rather than hardcoding its own.
    /// </summary>
    public const int MaxMemberNumberLength = 9;

    /// <summary>
    /// Allowed contribution rates — CIMR rates are a closed set decided by the fund,
    /// never free-form; they are expressed on a 0–100 scale.
    /// </summary>
    public static readonly IReadOnlyList<decimal> AllowedRates =
    [
        0m, 3m, 3.75m, 4.5m, 5.25m, 6m, 7m, 7.5m, 8m, 8.5m, 9m, 9.5m, 10m, 11m, 12m,
    ];
}
