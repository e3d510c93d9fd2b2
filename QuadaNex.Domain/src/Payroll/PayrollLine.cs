using QuadaNex.Domain.Enums;

namespace QuadaNex.Domain.Payroll;

/// <summary>A computed or parameter-described line on a pay slip.</summary>
public sealed record PayrollLine(
    string Code,
    string Label,
    LineCategory Category,
    decimal Base,
    decimal Rate,
    decimal EmployeeAmount,
    decimal EmployerAmount,
    bool TaxableForIncomeTax = false,
    bool TaxableForCnss = false);
