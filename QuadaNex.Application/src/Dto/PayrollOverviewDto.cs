namespace QuadaNex.Application.Dto;

/// <summary>The figures of a payroll month and of the month before.</summary>
public sealed record PayrollMonthDto(
    PayrollMonthFigures Current,
    PayrollMonthFigures Previous);

/// <summary>
/// The gross cost and the number of employees of one group.
/// </summary>
public sealed record PayrollGroupDto(string Name, decimal Gross, int Employees);
