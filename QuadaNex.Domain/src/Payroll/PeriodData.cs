using QuadaNex.Domain.Enums;

namespace QuadaNex.Domain.Payroll;

/// <summary>
/// A payroll period by its data — no database.
/// Used by the simulator, which never persists anything.
/// </summary>
public sealed record PeriodData(
    DateTime StartDate,
    DateTime EndDate,
    int Fortnight = 0,
    bool IsLastOfExercice = false)
{
    /// <summary>Periods in a year: 24 fortnights or 12 months.</summary>
    public static int PaymentsPerYear(PaymentFrequency frequency) =>
        frequency == PaymentFrequency.Fortnightly ? 24 : 12;
}
