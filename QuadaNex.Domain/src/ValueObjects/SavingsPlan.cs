namespace QuadaNex.Domain.ValueObjects;

/// <summary>
/// The employee's company savings plan: its number, duration, opening date and the amounts that
/// set it.
/// </summary>
/// <param name="EmployeeId">The employee this plan belongs to.</param>
/// <param name="PlanNumber">The plan number.</param>
/// <param name="DurationYears">The plan's duration in years.</param>
/// <param name="OpeningDate">Opening date of the plan.</param>
/// <param name="Contribution">Company contribution.</param>
/// <param name="AnnualSalaryIncome">Amount the plan is calculated on.</param>
public sealed record SavingsPlan(
    Guid EmployeeId,
    string PlanNumber,
    int DurationYears,
    DateTime OpeningDate,
    decimal Contribution,
    decimal AnnualSalaryIncome)
{
    /// <summary>Maximum length of the plan number.</summary>
    public const int MaxPlanNumberLength = 50;
}
