/*
 * LeaveCalculator reads this as base days per month, bonus days per five service years (spread
 * over 12 months) and a yearly cap.
 */
namespace QuadaNex.Domain.Payroll;

public sealed record LeaveRule(decimal DaysPerMonth, decimal BonusDaysPerFiveYears, decimal MaxDaysPerYear);
