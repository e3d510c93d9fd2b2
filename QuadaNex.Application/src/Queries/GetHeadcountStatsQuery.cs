using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Queries;

/// <summary>
/// The <em>registered</em>-staff breakdown: every employee with a hire date at or before
/// <see cref="AsOf"/> (a null date means today). A person not yet hired on that day is never
/// counted — a June 5 hire appears in the June 30 report but not the May one.
/// </summary>
public sealed record GetHeadcountStatsQuery(bool ActiveOnly = true, DateTime? AsOf = null) : IQuery<HeadcountStatsDto>;
