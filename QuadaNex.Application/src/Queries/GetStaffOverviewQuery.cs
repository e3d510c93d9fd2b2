using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Queries;

/// <summary>Indicateurs de l'effectif, calculés sur les salaires en vigueur aujourd'hui.</summary>
public sealed record GetStaffOverviewQuery();

/// <summary>Agrège l'effectif actif à la date du jour.</summary>
public sealed class GetStaffOverviewQueryHandler : IHandler<GetStaffOverviewQuery, StaffOverviewDto>
{
    private readonly IEmployeeRepository _employees;

    public GetStaffOverviewQueryHandler(IEmployeeRepository employees)
    {
        _employees = employees;
    }

    /// <inheritdoc />
    public async Task<StaffOverviewDto> HandleAsync(
        GetStaffOverviewQuery query,
        CancellationToken cancellationToken = default)
    {
        DateTime today = DateTime.Today;
        IReadOnlyList<Domain.Entities.Employee> employees = await _employees
            .ListAsync(activeOnly: true, null, cancellationToken);

        // A salary in force today wins; otherwise the earliest recorded salary is used, even if it
        // only starts later. An employee with no salaries gives null.
        List<decimal?> salaries = employees.Select(e =>
            e.SalaryOn(today)?.BaseSalary
            ?? e.Salaries.OrderBy(s => s.EffectiveFrom).FirstOrDefault()?.BaseSalary).ToList();

        // With two staff at 2000 and null, headcount is 2, payroll 2000 and WithoutSalary 1, since null
        // counts as zero in the sum and in WithoutSalary.
        return new StaffOverviewDto(
            ActiveEmployees: salaries.Count,
            BaseSalaryMass: salaries.Sum(s => s ?? 0m),
            WithoutSalary: salaries.Count(s => s is null or 0m));
    }
}
