using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Queries;

/// <summary>
/// Every employee matching the text, optionally only the active ones.
/// </summary>
public sealed record GetEmployeesQuery(string? Text = null, bool ActiveOnly = false);

/// <summary>
/// The matching employees as summaries, valued as of today.
/// </summary>
public sealed class GetEmployeesQueryHandler(IEmployeeRepository repository)
    : IHandler<GetEmployeesQuery, IReadOnlyList<EmployeeSummaryDto>>
{
    public async Task<IReadOnlyList<EmployeeSummaryDto>> HandleAsync(
        GetEmployeesQuery query, CancellationToken cancellationToken = default)
    {
        // Read once so all summaries share one valuation date; this list is neither paged nor
        // clamped, so it returns every match.
        var today = DateTime.Today;
        // A null text is passed through as is; the repository decides what it matches.
        var employees = await repository.ListAsync(query.ActiveOnly, query.Text, cancellationToken);
        return [.. employees.Select(e => EmployeeSummaryDto.FromEntity(e, today))];
    }
}
