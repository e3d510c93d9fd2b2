using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Queries;

/// <summary>
/// Lists the funds — optionally only the active ones.
/// </summary>
public sealed record GetFundsQuery(bool ActiveOnly = false) : IQuery<IReadOnlyList<FundDto>>;
