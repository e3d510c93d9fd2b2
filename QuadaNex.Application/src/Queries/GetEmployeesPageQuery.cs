using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Queries;

/// <summary>
/// One page of employees, optionally filtered by text, tag and activity.
/// </summary>
public sealed record GetEmployeesPageQuery(
    string? Text = null,
    bool ActiveOnly = false,
    int Skip = 0,
    int Take = 50,
    string? Tag = null) : IQuery<PagedResult<EmployeeSummaryDto>>;

/// <summary>
/// The requested page with the total match count. A negative skip reads from the
/// start; the page size is kept between 1 and <see cref="MaxPageSize"/>.
/// </summary>
public sealed class GetEmployeesPageQueryHandler(IEmployeeRepository repository)
    : IHandler<GetEmployeesPageQuery, PagedResult<EmployeeSummaryDto>>
{
    public const int MaxPageSize = 200;

    public async Task<PagedResult<EmployeeSummaryDto>> HandleAsync(
        GetEmployeesPageQuery query, CancellationToken cancellationToken = default)
    {
        // Captured once so every summary on the page is valued against the same date, even across
        // midnight.
        var today = DateTime.Today;
        var (employees, total) = await repository.PageAsync(
            query.ActiveOnly,
            query.Text,
            Math.Max(0, query.Skip),
            Math.Clamp(query.Take, 1, MaxPageSize),
            query.Tag,
            cancellationToken);
        // The total counts all matches, not just this page, so callers can compute the page count.
        return new PagedResult<EmployeeSummaryDto>(
            [.. employees.Select(e => EmployeeSummaryDto.FromEntity(e, today))], total);
    }
}
