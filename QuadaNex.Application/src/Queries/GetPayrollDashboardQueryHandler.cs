/*
 * Builds a payroll dashboard for one exercice of the current company, compared with the exercice
 * before it. HandleAsync picks the exercice, loads employees once into a dictionary, and calls
 * MonthsAsync for the selected and previous exercices. MonthsAsync walks periods in sequence order
 * and sums payslip results into monthly figures and per-department gross totals. The handler then
 * pairs months by position, finds the last month with counted payslips, and groups active
 * employees by contract type.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Queries;

public sealed class GetPayrollDashboardQueryHandler : IHandler<GetPayrollDashboardQuery, PayrollDashboardDto>
{
    private readonly IExerciceRepository _exercices;
    private readonly IPeriodRepository _periods;
    private readonly IPayslipRepository _payslips;
    private readonly IEmployeeRepository _employees;
    private readonly ICompanyScopeProvider _companyScope;

    public GetPayrollDashboardQueryHandler(
        IExerciceRepository exercices, IPeriodRepository periods, IPayslipRepository payslips,
        IEmployeeRepository employees, ICompanyScopeProvider companyScope)
    {
        _exercices = exercices;
        _periods = periods;
        _payslips = payslips;
        _employees = employees;
        _companyScope = companyScope;
    }

    public async Task<PayrollDashboardDto> HandleAsync(GetPayrollDashboardQuery query, CancellationToken cancellationToken = default)
    {
        var exercices = (await _exercices.ListAsync(cancellationToken)).OrderBy(e => e.StartDate).ToList();
        // An explicit ExerciceId selects only that exercice, or null if it is absent; otherwise
        // the latest-starting open exercice is used, falling back to the latest-starting exercice
        // of any status.
        var selected = query.ExerciceId is { } id
            ? exercices.FirstOrDefault(e => e.Id == id)
            : exercices.LastOrDefault(e => e.Status == ExerciceStatus.Open) ?? exercices.LastOrDefault();

        // The caller gets null both when nothing matches and when the exercice belongs to another
        // company.
        if (selected is null || selected.CompanyId != _companyScope.CurrentCompanyId)
        {
            return null;
        }

        // The previous exercice is the latest one starting strictly before the selected one; if
        // there is none, the dashboard has no comparison data.
        var previous = exercices.LastOrDefault(e => e.StartDate < selected.StartDate);

        // Both MonthsAsync calls share this dictionary for department lookups by employee Id.
        var staff = (await _employees.ListAsync(false, null, cancellationToken)).ToDictionary(e => e.Id);

        var current = await MonthsAsync(selected, staff, cancellationToken);
        var before = previous is null ? default((IReadOnlyList<Domain.Entities.Period> Periods, IReadOnlyList<PayrollMonthFigures> Months, IReadOnlyList<PayrollGroupDto> ByDepartment)?)
            : await MonthsAsync(previous, staff, cancellationToken);

        // Months are paired by position, not by calendar month: the i-th current period meets the
        // i-th previous one. A missing or shorter previous exercice yields an empty figure one
        // year back, e.g. period 2024-03 gets an empty 2023-03.
        var months = current.Periods
            .Select((p, i) => new PayrollMonthDto(
                current.Months[i],
                before.HasValue && i < before.Value.Months.Count ? before.Value.Months[i]
                    : PayrollMonthFigures.Empty(p.Year - 1, p.Month)))
            .ToList();

        // Un mois non généré ne doit pas masquer le précédent comme "latest".
        var latestIndex = current.Months
            .Select((f, i) => (f, i))
            .LastOrDefault(x => x.f.Payslips > 0);
        // This is a count, not an index: if months 0 to 3 have payslips and month 4 has none, i is
        // 3 and the result is 4. With no payslips at all, LastOrDefault gives a default tuple with
        // a null figure, so the result is 0.
        var referenceIndex = latestIndex.f is not null && latestIndex.f.Payslips > 0
            ? latestIndex.i + 1
            : 0;

        var today = DateTime.Today;
        var active = staff.Values.Where(e => e.IsActive).ToList();

        // The type comes from the contract in force today, else the last listed contract;
        // employees with neither fall under "—". Gross stays zero because only headcount is
        // grouped.
        var byContract = active
            .GroupBy(e => e.ContractOn(today)?.Type ?? e.Contracts.LastOrDefault()?.Type)
            .OrderByDescending(g => g.Count())
            .Select(g => new PayrollGroupDto(
                g.Key?.ToString() ?? "—",
                decimal.Zero,
                g.Count()))
            .ToList();

        return new PayrollDashboardDto(
            ExerciceDto.FromEntity(selected)!,
            previous is null ? null : ExerciceDto.FromEntity(previous),
            months,
            referenceIndex,
            current.ByDepartment,
            byContract,
            active.Count);
    }

    private async Task<(IReadOnlyList<Domain.Entities.Period> Periods, IReadOnlyList<PayrollMonthFigures> Months,
        IReadOnlyList<PayrollGroupDto> ByDepartment)> MonthsAsync(Exercice exercice,
        IReadOnlyDictionary<Guid, Employee> staff, CancellationToken cancellationToken)
    {
        var periods = (await _periods.ListByExerciceAsync(exercice.Id, cancellationToken)).OrderBy(p => p.Sequence).ToList();
        var months = new List<PayrollMonthFigures>();
        // Department names merge case-insensitively. Each HashSet counts an employee once per
        // department across the whole exercice.
        var byDepartment = new Dictionary<string, (decimal Gross, HashSet<Guid> Staff)>(StringComparer.CurrentCultureIgnoreCase);

        foreach (var period in periods)
        {
            var figures = PayrollMonthFigures.Empty(period.Year, period.Month);
            var payslips = await _payslips.ListByPeriodAsync(period.Id, null, cancellationToken);
            // Only validated or paid payslips that carry a result are counted; every other payslip
            // adds nothing to the totals or the count.
            foreach (var payslip in payslips.Where(p => p.Status is PayslipStatus.Validated or PayslipStatus.Paid && p.Result is not null))
            {
                var r = payslip.Result!;
                figures += new PayrollMonthFigures(period.Year, period.Month,
                    r.GrossSalary, r.NetSalary, r.IncomeTax, r.CnssEmployee + r.AmoEmployee,
                    r.EmployerContributions, 1);

                // Payslips for employees missing from staff or with a blank department go under
                // "Sans service".
                var department = staff.TryGetValue(payslip.EmployeeId, out var employee) && !string.IsNullOrWhiteSpace(employee.Department)
                    ? employee.Department!
                    : "Sans service";
                var entry = byDepartment.GetValueOrDefault(department, (Gross: decimal.Zero, Staff: new HashSet<Guid>()));
                entry.Staff.Add(payslip.EmployeeId);
                // The tuple is a value, so it must be stored back; the HashSet inside is shared,
                // so the Add above already updated it.
                byDepartment[department] = (entry.Gross + r.GrossSalary, entry.Staff);
            }

            months.Add(figures);
        }

        IReadOnlyList<PayrollGroupDto> departments =
        [
            .. byDepartment
                .Select(x => new PayrollGroupDto(x.Key, x.Value.Gross, x.Value.Staff.Count))
                .OrderByDescending(g => g.Gross)
        ];

        return (periods, months, departments);
    }
}
