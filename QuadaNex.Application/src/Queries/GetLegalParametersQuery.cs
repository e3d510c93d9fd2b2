/*
 * Returns every stored legal-parameter version as a DTO in a read-only list.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Queries;

/// <summary>Reads the legal-parameter versions (salary bareme, rates, thresholds, effective dates).</summary>
public sealed record GetLegalParametersQuery : IQuery<IReadOnlyList<LegalParametersDto>>;

/// <summary>Handles <see cref="GetLegalParametersQuery"/>.</summary>
public sealed class GetLegalParametersQueryHandler : IHandler<GetLegalParametersQuery, IReadOnlyList<LegalParametersDto>>
{
    private readonly ILegalParametersRepository _repository;

    /// <summary>Initialises the handler.</summary>
    public GetLegalParametersQueryHandler(ILegalParametersRepository repository) => _repository = repository;

    public async Task<IReadOnlyList<LegalParametersDto>> HandleAsync(GetLegalParametersQuery query, CancellationToken cancellationToken = default)
    {
        var all = await _repository.ListAsync(cancellationToken);
        var rates = new List<LegalParametersDto>();
        // Sorting by ValidFrom from newest to oldest puts the most recent version first; versions
        // with the same date keep the order the repository returned, because LINQ ordering is
        // stable.
        rates.AddRange(all.OrderByDescending(p => p.ValidFrom).Select(LegalParametersDto.FromEntity));
        return rates.AsReadOnly();
    }
}
