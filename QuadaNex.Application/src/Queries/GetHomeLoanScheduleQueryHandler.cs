/*
 * Returns a home loan's amortization schedule. It loads the loan by id, throws DomainException
 * when the loan is missing, and maps each instalment from the loan's Schedule method to a
 * HomeLoanInstalmentDto, keeping that method's order.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Queries;

public sealed class GetHomeLoanScheduleQueryHandler : IHandler<GetHomeLoanScheduleQuery, IReadOnlyList<HomeLoanInstalmentDto>>
{
    private readonly IHomeLoanRepository homeLoans;

    public GetHomeLoanScheduleQueryHandler(IHomeLoanRepository homeLoans) => this.homeLoans = homeLoans;

    public async Task<IReadOnlyList<HomeLoanInstalmentDto>> HandleAsync(GetHomeLoanScheduleQuery query, CancellationToken cancellationToken = default)
    {
        var loan = await homeLoans.GetByIdAsync(query.Id, cancellationToken)
            ?? throw new DomainException("The home loan does not exist.");

        return loan.Schedule().Select(HomeLoanInstalmentDto.FromValue).ToList();
    }
}
