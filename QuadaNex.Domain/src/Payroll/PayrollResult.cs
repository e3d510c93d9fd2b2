using System.Collections.Generic;

namespace QuadaNex.Domain.Payroll;

/// <summary>
/// Outcome of one monthly pay run, kept as a value record so a stored result stays fixed. The
/// Snapshot holds the rates in force at calculation, so the payslip reproduces without reading
/// current settings. ExpenseBase defaults to zero and sits last, so it can be omitted where
/// gratuity is not computed.
/// </summary>
public sealed record PayrollResult(
    decimal PaidDays,
    decimal BaseSalary,
    decimal OvertimeAmount,
    decimal SeniorityAmount,
    decimal EarningsAmount,          // total primes + indemnités
    decimal GrossSalary,             // Σ gains for the period = CNSS base
    decimal CnssBase,                // GrossSalary (kept separately for clarity)
    decimal CnssCeilinged,           // capped at the monthly ceiling
    decimal CnssEmployee,
    decimal AmoEmployee,
    decimal TaxableGross,            // GrossSalary − CNSS part sal.
    decimal ProfessionalExpenses,    // capped at monthly ceiling
    decimal NetTaxable,
    decimal IncomeTax,               // IR (annualized, minus 1/12th family deduction)
    decimal Css,
    decimal FundsEmployee,
    decimal Advance,
    decimal NetBeforeRounding,
    decimal Rounding,
    decimal NetSalary,
    decimal EmployerContributions,
    decimal TotalDeductions,
    IReadOnlyList<PayrollLine> Lines,
    PayrollSnapshot Snapshot,
    decimal ExpenseBase = 0m);       // Σ of gains flagged IsExpenseBase (pro-rated; for gratuity)

/// <summary>
/// Rates and rule inputs captured at calculation time, so a historical payslip
/// reproduces exactly even if the org's rates are changed later.
/// </summary>
public sealed record PayrollSnapshot(
    decimal ProfessionalExpenseRate,
    decimal IncomeTaxRate,
    decimal IncomeTaxDeduction,
    decimal FamilyDeduction,
    decimal SeniorityRate,
    decimal SeniorityYears,
    decimal HourlyRate,
    decimal AnnualizedNetTaxable);
