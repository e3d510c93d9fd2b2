namespace QuadaNex.Application.Dto;

/// <summary>
/// A page of a larger list.
/// </summary>
public sealed record PagedResult<T>(IReadOnlyList<T> Items, int Total);
