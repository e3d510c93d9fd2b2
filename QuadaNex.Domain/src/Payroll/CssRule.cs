/*
 * Immutable value pairing a monthly net threshold with a rate; records compare by value.
 */
namespace QuadaNex.Domain.Payroll;

public sealed record CssRule(decimal MonthlyNetThreshold, decimal Rate);
