/*
 * Immutable rule giving an annual amount per dependant, capped at a maximum dependant count.
 */
namespace QuadaNex.Domain.Payroll;

public sealed record FamilyDeductionRule(decimal AnnualPerDependant, int MaxDependants);
