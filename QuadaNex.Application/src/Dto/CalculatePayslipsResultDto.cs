using System.Collections.Generic;

namespace QuadaNex.Application.Dto;

/// <summary>Result of a bulk payslip calculation across a pay period.</summary>
/// <param name="Calculated" type="int">How many payslips were computed.</param>
/// <param name="Skipped" type="int">How many payslips were skipped.</param>
/// <param name="Failures" type="IReadOnlyList{string}">Error
/// messages.</param>
public sealed record CalculatePayslipsResultDto(int Calculated, int Skipped,
    IReadOnlyList<string> Failures);
