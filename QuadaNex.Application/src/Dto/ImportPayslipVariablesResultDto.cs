/*
 * Immutable import result holding a count of updated items and a list of failure messages.
 */
namespace QuadaNex.Application.Dto;

public sealed record ImportPayslipVariablesResultDto(int Updated, IReadOnlyList<string> Failures);
