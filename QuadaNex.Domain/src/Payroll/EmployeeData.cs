/*
 * Immutable record of the per-employee inputs payroll reads.
 */
using QuadaNex.Domain.Enums;

namespace QuadaNex.Domain.Payroll;

/// <summary>
/// When omitted, Regime defaults to "DEFAULT" and the expense-rate override to null.
/// </summary>
public sealed record EmployeeData(
    ContractType Contract,
    PaymentFrequency Frequency,
    DateTime? HireDate,
    int Dependants,
    string Regime = "DEFAULT",
    decimal? ProfessionalExpenseRateOverride = null);
