using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Queries;

/// <summary>The full amortization schedule of a home loan.</summary>
public sealed record GetHomeLoanScheduleQuery(Guid Id) : IQuery<IReadOnlyList<HomeLoanInstalmentDto>>;
