namespace QuadaNex.Application.Dto;

/// <summary>Outcome of a bulk legacy-payslip import.</summary>
/// <param name="Created">How many payslips were imported.</param>
/// <param name="Skipped">How many rows were skipped.</param>
/// <param name="Drafts">How many imported payslips are drafts.</param>
public sealed record ImportLegacyPayslipsResultDto(int Created, int Skipped,
    IReadOnlyList<string> Failures, int Drafts = 0,
    IReadOnlyList<string>? Remarks = null);
