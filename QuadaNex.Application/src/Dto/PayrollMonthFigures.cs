namespace QuadaNex.Application.Dto;

/// <summary>The figures of one payroll month.</summary>
public sealed record PayrollMonthFigures(
    int Year,
    int Month,
    decimal Gross,
    decimal Net,
    decimal IncomeTax,
    decimal EmployeeContributions,
    decimal EmployerContributions,
    int Payslips)
{
    /// <summary>
    /// All amounts and the payslip count are zero, so adding it leaves a sum unchanged.
    /// </summary>
    public static PayrollMonthFigures Empty(int year, int month) => new(
        year, month, 0m, 0m, 0m, 0m, 0m, 0);

    /// <summary>What the company pays the employee - gross plus the employer share.</summary>
    public decimal EmployerCost => Gross + EmployerContributions;

    /// <summary>The employee and the employer contributions together.</summary>
    public decimal SocialContributions => EmployeeContributions + EmployerContributions;

    /// <summary>
    /// Year and Month always come from the left operand, so summing figures for different months
    /// keeps a's period. Example: March plus April gives March with both payslip counts added.
    /// </summary>
    public static PayrollMonthFigures operator +(PayrollMonthFigures a, PayrollMonthFigures b) => new(
        a.Year,
        a.Month,
        a.Gross + b.Gross,
        a.Net + b.Net,
        a.IncomeTax + b.IncomeTax,
        a.EmployeeContributions + b.EmployeeContributions,
        a.EmployerContributions + b.EmployerContributions,
        a.Payslips + b.Payslips);
}
