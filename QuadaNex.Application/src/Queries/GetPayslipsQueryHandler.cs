/*
 * Lists one period's payslips, optionally for one fortnight, as summaries, loading their employees
 * in one batch and keying them by id. An optional tag, trimmed and matched case-insensitively
 * under the current culture, keeps only payslips whose employee carries it. Payslips whose
 * employee is not found are dropped, and the rest are sorted by employee number.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Queries;

/// <summary>Handles <see cref="GetPayslipsQuery"/>.</summary>
public sealed class GetPayslipsQueryHandler : IHandler<GetPayslipsQuery, IReadOnlyList<PayslipSummaryDto>>
{
    private readonly IPayslipRepository _payslips;
    private readonly IEmployeeRepository _employees;

    public GetPayslipsQueryHandler(IPayslipRepository payslips, IEmployeeRepository employees)
    {
        _payslips = payslips;
        _employees = employees;
    }

    public async Task<IReadOnlyList<PayslipSummaryDto>> HandleAsync(GetPayslipsQuery query, CancellationToken cancellationToken = default)
    {
        var payslips = await _payslips.ListByPeriodAsync(query.PeriodId, query.Fortnight, cancellationToken);
        var employees = await _employees.ListByIdsAsync(
            payslips.Select(p => p.EmployeeId), cancellationToken);
        // The same lookup serves both the tag filter and the final join, so employees are read
        // once.
        var byId = employees.ToDictionary(e => e.Id);

        // The tag narrows the list to the employees carrying it.
        var tag = query.Tag?.Trim();
        // A tag of only spaces trims to empty, so the whole period is listed unfiltered.
        if (!string.IsNullOrEmpty(tag))
        {
            payslips = payslips
                .Where(p => byId.TryGetValue(p.EmployeeId, out var e) &&
                    e.Tags.Contains(tag, StringComparer.CurrentCultureIgnoreCase))
                .ToArray();
        }

        return payslips
            // A payslip whose employee is gone (deleted since) has no one to show.
            .Where(p => byId.ContainsKey(p.EmployeeId))
            .Select(p => PayslipSummaryDto.FromEntity(p, byId[p.EmployeeId]))
            .OrderBy(p => p.EmployeeNumber)
            .ToList();
    }
}
