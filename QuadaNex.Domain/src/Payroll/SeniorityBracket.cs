namespace QuadaNex.Domain.Payroll;

/// <summary>
/// Seniority rate that applies once service exceeds the given years.
/// </summary>
public sealed record SeniorityBracket(decimal OverYears, decimal Rate);
