/*
 * Lists home loans with their borrowers' names. Loans come from the loan repository by the
 * optional employee id; their employees are then fetched in one batch and joined by id. The
 * results are sorted with the latest first due date first.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Queries;

public sealed class GetHomeLoansQueryHandler : IHandler<GetHomeLoansQuery, IReadOnlyList<HomeLoanDto>>
{
    private readonly IHomeLoanRepository homeLoans;
    private readonly IEmployeeRepository employees;

    public GetHomeLoansQueryHandler(IHomeLoanRepository homeLoans, IEmployeeRepository employees)
    {
        this.homeLoans = homeLoans;
        this.employees = employees;
    }

    public async Task<IReadOnlyList<HomeLoanDto>> HandleAsync(GetHomeLoansQuery query, CancellationToken cancellationToken = default)
    {
        var list = await homeLoans.ListAsync(query.EmployeeId, cancellationToken);
        var people = await employees.ListByIdsAsync(list.Select(l => l.EmployeeId), cancellationToken);
        var names = people.ToDictionary(e => e.Id, e => e.FullName);

        return list.OrderByDescending(l => l.FirstDueDate)
            .Select(l => HomeLoanDto.FromEntity(l, names.GetValueOrDefault(l.EmployeeId, string.Empty)))
            .ToList();
    }
}
