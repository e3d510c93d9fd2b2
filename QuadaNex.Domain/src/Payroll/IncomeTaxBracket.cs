/*
 * One income tax bracket: a rate and deduction, with a nullable upper bound.
 */
namespace QuadaNex.Domain.Payroll;

public sealed record IncomeTaxBracket(decimal? UpTo, decimal Rate, decimal Deduction);
