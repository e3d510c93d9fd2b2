using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Queries;

public sealed record GetPayslipDetailsQuery(
    IReadOnlyList<Guid> PeriodIds,
    int? Fortnight = null,
    string? Tag = null
);

/// <summary>
/// Returns every payslip (with full computation detail) for the selected
/// periods in a single call — the caller decides how to bundle them (e.g. every payslip of a company
/// in one document).
/// </summary>
public sealed class GetPayslipDetailsQueryHandler(IPayslipRepository payslips, IEmployeeRepository employees, IPeriodRepository periods)
    : IHandler<GetPayslipDetailsQuery, IReadOnlyList<PayslipDto>>
{
    public async Task<IReadOnlyList<PayslipDto>> HandleAsync(GetPayslipDetailsQuery query, CancellationToken cancellationToken = default)
    {
        var tag = query.Tag?.Trim();
        var result = new List<PayslipDto>();

        // Distinct keeps a period listed twice from duplicating its payslips.
        foreach (var periodId in query.PeriodIds.Distinct())
        {
            var period = await periods.GetByIdAsync(periodId, cancellationToken);
            if (period is null) continue; // an invalid period simply does not appear in the result
            var items = await payslips.ListByPeriodAsync(periodId, query.Fortnight, cancellationToken);
            // Employees are fetched once per period and keyed by id for lookup.
            var staff = (await employees.ListByIdsAsync(items.Select(p => p.EmployeeId), cancellationToken)).ToDictionary(e => e.Id);
            foreach (var payslip in items)
            {
                // Payslips without a computed result, or whose employee was not returned, are
                // skipped silently.
                if (payslip.Result is null || !staff.TryGetValue(payslip.EmployeeId, out var employee)) continue;
                // Trimming first means a whitespace-only tag counts as empty and disables
                // filtering. Tag matching ignores case under the current culture.
                if (string.IsNullOrEmpty(tag) || employee.Tags.Contains(tag, StringComparer.CurrentCultureIgnoreCase))
                {
                    result.Add(PayslipDto.FromEntity(payslip, employee, period));
                }
            }
        }

        return result;
    }
}
