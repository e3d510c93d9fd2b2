namespace QuadaNex.Domain.Payroll;

/// <summary>
/// The guaranteed interprofessional minimum wage (SMIG), a pay parameter.
/// Expressed as an hourly rate; the monthly amount derives from the hours
/// worked in the month.
/// </summary>
public sealed record SmigRule(decimal HourlyRate, decimal MonthlyHours)
{
    /// <summary>The minimum monthly pay implied by this hourly rate.</summary>
    public decimal MonthlyAmount => Money.Round(HourlyRate * MonthlyHours);
}
