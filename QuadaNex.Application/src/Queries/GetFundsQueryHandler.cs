/*
 * Lists funds for a GetFundsQuery: the repository receives the query's ActiveOnly flag, and the
 * handler sorts what it returns by fund code and maps each entity to a FundDto into a materialized
 * list.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Queries;

/// <summary>
/// Handles <see cref="GetFundsQuery"/>: the funds, ordered by code and returned whole.
/// </summary>
public sealed class GetFundsQueryHandler : IHandler<GetFundsQuery, IReadOnlyList<FundDto>>
{
    private readonly IFundRepository fundRepository;

    public GetFundsQueryHandler(IFundRepository repository) => fundRepository = repository;

    public async Task<IReadOnlyList<FundDto>> HandleAsync(GetFundsQuery query, CancellationToken cancellationToken = default)
    {
        var funds = await fundRepository.ListAsync(query.ActiveOnly, cancellationToken);
        return funds.OrderBy(f => f.Code).Select(FundDto.FromEntity).ToList();
    }
}
