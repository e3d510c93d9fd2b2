namespace QuadaNex.Domain.ValueObjects;

/// <summary>
/// An overtime line: the hourly rate and the number of overtime hours in that rate band.
/// </summary>
public sealed record OvertimeEntry(decimal Rate, decimal Hours);
