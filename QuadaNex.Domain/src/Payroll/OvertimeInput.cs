namespace QuadaNex.Domain.Payroll;

/// <summary>
/// One overtime rate with its number of hours.
/// </summary>
public sealed record OvertimeInput(decimal Rate, decimal Hours);
