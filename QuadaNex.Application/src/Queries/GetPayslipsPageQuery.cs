using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Queries;

public sealed record GetPayslipsPageQuery(
    Guid PeriodId,
    int? Fortnight = null,
    PayslipStatus? Status = null,
    string? Text = null,
    int Skip = 0,
    int Take = 50,
    string? Tag = null
) : IQuery<PayslipPageDto>;

/// <summary>
/// Paginated listing of the payslips of a period (with filters by fortnight, status, search text
/// and tag), already combined with the employee, plus a companion aggregate with the totals of the
/// period for the same fortnight and tag. The full detail is loaded separately, per payslip,
/// via <see cref="GetPayslipQuery"/>.
/// </summary>
public sealed class GetPayslipsPageQueryHandler(
    IPayslipRepository payslips,
    IEmployeeRepository employees,
    IPeriodRepository periods,
    ICompanyScopeProvider companyScope)
    : IHandler<GetPayslipsPageQuery, PayslipPageDto>
{
    public const int MaxPageSize = 200;

    public async Task<PayslipPageDto> HandleAsync(GetPayslipsPageQuery query, CancellationToken cancellationToken = default)
    {
        var period = await periods.GetByIdAsync(query.PeriodId, cancellationToken);
        if (period is null || period.CompanyId != companyScope.CurrentCompanyId)
        {
            throw new DomainException("The period does not exist.");
        }

        var take = Math.Clamp(query.Take, 1, MaxPageSize);
        var (items, total) = await payslips.PageByPeriodAsync(query.PeriodId, query.Fortnight, query.Status, query.Text, Math.Max(0, query.Skip), take, query.Tag, cancellationToken);
        var staff = (await employees.ListByIdsAsync(items.Select(p => p.EmployeeId), cancellationToken)).ToDictionary(e => e.Id);
        var summaries = items
            .Where(p => staff.ContainsKey(p.EmployeeId))
            .Select(p => PayslipSummaryDto.FromEntity(p, staff[p.EmployeeId]))
            .ToList();
        var summary = await payslips.SummarizeByPeriodAsync(query.PeriodId, query.Fortnight, query.Tag, cancellationToken);
        return new PayslipPageDto(summaries, total, summary);
    }
}
