using QuadaNex.Domain.Enums;

namespace QuadaNex.Domain.Payroll;

/// <summary>Immutable input snapshot for one employee and one period (PAIE-012).</summary>
public sealed record PayrollInput(
    PeriodData Period,
    EmployeeData Employee,
    ProfileData Profile,
    LegalContent Legal,
    decimal Salary,
    decimal UnpaidDays,
    decimal WorkedHolidays,
    decimal DaysWorked,
    IReadOnlyList<OvertimeInput> Overtime,
    IReadOnlyList<EarningInput> Earnings,
    IReadOnlyList<FundInput> Funds,
    decimal Advance,
    HomeLoanData HomeLoan,
    TerminationInput Termination,
    YearToDate YearToDate,
    decimal HoursWorked = 0m);   // PAIE-052: Contract Hours per Week, 0 = no contract data
