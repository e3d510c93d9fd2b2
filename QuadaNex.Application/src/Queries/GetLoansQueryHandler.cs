/*
 * Lists loans for the employee named in the query, newest date first. It fetches the repaid value
 * for each loan and the employees' full names in one batch call each, then joins them to the loans
 * by id.
 */
using System.Collections.ObjectModel;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Queries;

public sealed class GetLoansQueryHandler(ILoanRepository loans, IEmployeeRepository employees)
    : IHandler<GetLoansQuery, IReadOnlyList<LoanDto>>
{
    public async Task<IReadOnlyList<LoanDto>> HandleAsync(
        GetLoansQuery query, CancellationToken cancellationToken = default)
    {
        var list = await loans.ListAsync(query.EmployeeId, cancellationToken);
        var repaid = await loans.RepaidAsync(list.Select(l => l.Id), null, cancellationToken);
        var names = (await employees.ListByIdsAsync(list.Select(l => l.EmployeeId), cancellationToken))
            .ToDictionary(e => e.Id, e => e.FullName);
        var result = new List<LoanDto>();
        result.AddRange(list.OrderByDescending(l => l.Date)
            .Select(l => LoanDto.FromEntity(l, names.GetValueOrDefault(l.EmployeeId, string.Empty), repaid.GetValueOrDefault(l.Id))));
        return new ReadOnlyCollection<LoanDto>(result);
    }
}
