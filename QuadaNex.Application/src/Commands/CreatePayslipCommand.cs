using System.Collections.Generic;

namespace QuadaNex.Application.Commands;

/// <summary>
/// One fully formed payslip imported from the legacy system. Every amount, including Net, is
/// carried over exactly as it was stored.
/// </summary>
public sealed record LegacyPayslipRow(
    string EmployeeNumber,
    int Year,
    int Month,
    int Fortnight,
    decimal PaidDays,
    decimal BaseSalary,
    decimal Seniority,
    decimal Overtime,
    decimal Bonus,
    decimal Indemnity,
    decimal Gross,
    decimal CnssBase,
    decimal CnssCeilinged,
    decimal CnssEmployee,
    decimal AmoEmployee,
    decimal SocialOrganizations,
    decimal TaxableGross,
    decimal ProfessionalExpenses,
    decimal NetTaxable,
    decimal IncomeTax,
    decimal Css,
    decimal Advance,
    decimal Round,
    decimal Net,
    decimal TotalDeductions,
    decimal EmployerContributions,
    bool Paid = false,
    IReadOnlyList<LegacyPayslipItem>? EarningItems = null,
    IReadOnlyList<LegacyPayslipItem>? FundItems = null,
    bool Validated = true);

/// <summary>A single labelled amount of a legacy payslip.</summary>
public sealed record LegacyPayslipItem(string Label, decimal Amount);
