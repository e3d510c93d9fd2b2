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

/// <summary>Recomputation of the work stoppages.</summary>
public sealed record RefreshWorkStoppagesCommand(DateTime? Today = null);

#endregion
