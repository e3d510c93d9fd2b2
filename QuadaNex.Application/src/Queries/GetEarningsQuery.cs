/*
 * Lists earnings, optionally only the active ones, sorted by code and mapped to DTOs.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Queries;

/// <summary>Liste les gains (primes, indemnités, forfaits).</summary>
public sealed record GetEarningsQuery(bool ActiveOnly = false) : IQuery<IReadOnlyList<EarningDto>>;

/// <summary>Handler de <see cref="GetEarningsQuery"/>.</summary>
public sealed class GetEarningsQueryHandler : IHandler<GetEarningsQuery, IReadOnlyList<EarningDto>>
{
    private readonly IEarningRepository _repository;

    /// <summary>Construit le handler.</summary>
    public GetEarningsQueryHandler(IEarningRepository repository)
    {
        _repository = repository;
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyList<EarningDto>> HandleAsync(
        GetEarningsQuery query,CancellationToken cancellationToken = default)
    {
        var earnings = await _repository.ListAsync(query.ActiveOnly, cancellationToken);
        // Sorting by Code happens in memory, whatever order the repository returns, and the
        // collection expression materializes the result into a list.
        return [.. earnings.OrderBy(e => e.Code).Select(EarningDto.FromEntity)];
    }
}
