namespace QuadaNex.Application.Commands;

#region Commands and results

/// <summary>
/// The changing inputs of one payslip, matched to an employee by his number. A null column
/// carries no value for that input.
/// </summary>
public sealed record PayslipVariableRow(
    string EmployeeNumber,
    decimal? UnpaidDays,
    decimal? WorkedHolidays,
    decimal? DaysWorked,
    decimal? Overtime25,
    decimal? Overtime50,
    decimal? Overtime100,
    decimal? Advance,
    decimal? HoursWorked = null,
    IReadOnlyDictionary<string, decimal?>? Earnings = null);

/// <summary>Variables du mois importées (Excel) sur les bulletins d'une période et d'une quinzaine.</summary>
public sealed record ImportPayslipVariablesCommand(Guid PeriodId, IReadOnlyList<PayslipVariableRow> Rows, int Fortnight = 0);

#endregion
