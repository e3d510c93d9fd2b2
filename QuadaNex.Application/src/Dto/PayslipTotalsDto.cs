/*
 * Sums payroll results into running totals. Start from None and call Add once per result. Each
 * call returns a new record and leaves the current one unchanged.
 */
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Application.Dto;

public sealed record PayslipTotalsDto(
    int Payslips,
    decimal PaidDays,
    decimal BaseSalary,
    decimal GrossSalary,
    decimal TaxableGross,
    decimal CnssEmployee,
    decimal AmoEmployee,
    decimal FundsEmployee,
    decimal ProfessionalExpenses,
    decimal NetTaxable,
    decimal IncomeTax,
    decimal NetSalary,
    decimal EmployerContributions)
{
    /// <summary>
    /// Zero starting point for the sums. Payslips counts the results added, so it stays 0 until the
    /// first Add.
    /// </summary>
    public static PayslipTotalsDto None { get; } = new(0, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m);

    /// <summary>
    /// Adds each result amount to its matching field and increments Payslips. For example, adding
    /// results with GrossSalary 5000 and 3000 to None gives Payslips 2 and GrossSalary 8000.
    /// </summary>
    public PayslipTotalsDto Add(PayrollResult result) => new(
        Payslips + 1,
        PaidDays + result.PaidDays,
        BaseSalary + result.BaseSalary,
        GrossSalary + result.GrossSalary,
        TaxableGross + result.TaxableGross,
        CnssEmployee + result.CnssEmployee,
        AmoEmployee + result.AmoEmployee,
        FundsEmployee + result.FundsEmployee,
        ProfessionalExpenses + result.ProfessionalExpenses,
        NetTaxable + result.NetTaxable,
        IncomeTax + result.IncomeTax,
        NetSalary + result.NetSalary,
        EmployerContributions + result.EmployerContributions);
}
