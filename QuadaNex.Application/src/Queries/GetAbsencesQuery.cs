/*
 * Query input for the absence list, optionally narrowed by employee and date range.
 */
using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Queries;

public sealed record GetAbsencesQuery(
    Guid? EmployeeId = null,
    DateTime? From = null,
    DateTime? To = null) : IQuery<IReadOnlyList<AbsenceDto>>;
