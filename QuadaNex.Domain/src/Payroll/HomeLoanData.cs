/*
 * Holds a home loan's interest and principal amounts and whether it is social.
 */
namespace QuadaNex.Domain.Payroll;

public sealed record HomeLoanData(decimal Interest, decimal Principal, bool IsSocial);
