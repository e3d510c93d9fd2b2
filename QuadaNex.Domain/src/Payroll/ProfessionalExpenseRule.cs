namespace QuadaNex.Domain.Payroll;

/// <summary>
/// Deduction for professional expenses at one rate, from data.
/// </summary>
public sealed record ProfessionalExpenseRule(
    string Regime,
    decimal? UpToAnnualGross,
    decimal Rate,
    decimal AnnualCap)
{
    /// <summary>
    /// Regime name the rule falls back on when no other regime matches.
    /// </summary>
    public const string DefaultRegime = "DEFAULT";
}
