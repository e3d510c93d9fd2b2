/*
 * Carries one fund's employee and employer rates, fixed and manual amounts, and flags for tax
 * deductibility, its cap percent and deduction from net.
 */
namespace QuadaNex.Domain.Payroll;

public sealed record FundInput(Guid Id, string Code, string Label,
    decimal EmployeeRate, decimal EmployeeAmount, decimal EmployerRate,
    decimal EmployerAmount, decimal ManualEmployee, decimal ManualEmployer,
    bool DeductibleFromTax, decimal DeductibleCapPercent, bool DeductedFromNet);
