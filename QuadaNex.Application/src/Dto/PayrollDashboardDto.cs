/*
 * Builds a payroll dashboard comparing a fiscal year with the previous one, with monthly rows,
 * groupings by service and by contract, and an active employee count. Every computed total and
 * average uses only the first ComparedMonths entries of Months, so any later months are left out.
 */
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Dto;

public sealed record PayrollDashboardDto(
    ExerciceDto Exercice,
    ExerciceDto PreviousExercice,
    IReadOnlyList<PayrollMonthDto> Months,
    int ComparedMonths,
    IReadOnlyList<PayrollGroupDto> Services,
    IReadOnlyList<PayrollGroupDto> Contracts,
    int ActiveEmployees)
{
    /// <summary>Cumul des mois compares, exercice courant.</summary>
    public PayrollMonthFigures Current => Months
        .Take(ComparedMonths)
        .Aggregate(
            PayrollMonthFigures.Empty(Exercice.EndDate.Year, 1),
            (sum, m) => sum + m.Current);

    /// <summary>
    /// Counts payslips as headcount: with 3 compared months of 10, 12 and 14 payslips, this gives
    /// 36 / 3 = 12. Zero compared months returns zero and skips the division.
    /// </summary>
    public decimal AverageHeadcount => ComparedMonths is 0
        ? decimal.Zero
        : Months.Take(ComparedMonths).Sum(m => m.Current.Payslips)
            / (decimal)ComparedMonths;
    
    /// <summary>Cumul des mois compares, exercice precedent.</summary>
    public PayrollMonthFigures Previous => Months
        .Take(ComparedMonths)
        .Aggregate(
            PayrollMonthFigures.Empty(Exercice.StartDate.Year - 1, 1),
            (sum, m) => sum + m.Previous);

    /// <summary>
    /// Same as AverageHeadcount, but over each month's previous-year payslip counts.
    /// </summary>
    public decimal PreviousAverageHeadcount => ComparedMonths is 0
        ? decimal.Zero
        : Months.Take(ComparedMonths).Sum(m => m.Previous.Payslips)
            / (decimal)ComparedMonths;
}
