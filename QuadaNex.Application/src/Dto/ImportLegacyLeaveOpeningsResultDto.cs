namespace QuadaNex.Application.Dto;

/// <summary>Outcome of a bulk leave-opening import.</summary>
/// <param name="Applied">How many opening balances were applied.</param>
public sealed record ImportLegacyLeaveOpeningsResultDto(int Applied,
    IReadOnlyList<string> Failures);
