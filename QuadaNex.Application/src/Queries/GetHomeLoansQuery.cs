/*
 * Home-loan list query; a non-null EmployeeId is passed on as a filter.
 */
using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Queries;

public sealed record GetHomeLoansQuery(Guid? EmployeeId = null) : IQuery<IReadOnlyList<HomeLoanDto>>;
