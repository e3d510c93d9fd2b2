using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Queries;

/// <summary>Lists all payroll profiles.</summary>
public sealed record GetProfilesQuery : IQuery<IReadOnlyList<ProfileDto>>;
