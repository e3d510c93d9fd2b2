namespace QuadaNex.Application.Dto;

/// <summary>Outcome of a bulk employee import.</summary>
/// <param name="Created">How many employees were added.</param>
/// <param name="Failures">Errors for the rows that were not added.</param>
public sealed record ImportEmployeesResultDto(
    int Created,
    IReadOnlyList<string> Failures,
    IReadOnlyList<string> Remarks);
