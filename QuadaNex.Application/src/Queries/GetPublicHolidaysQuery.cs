using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Queries;

/// <summary>Liste les jours fériés d'une fenêtre.</summary>
/// <param name="From">Début (inclus) ; <see langword="null"/> = sans borne basse.</param>
/// <param name="To">Fin (incluse) ; <see langword="null"/> = sans borne haute.</param>
public sealed record GetPublicHolidaysQuery(DateTime? From = null, DateTime? To = null);

/// <summary>Exécute les requêtes de jours fériés.</summary>
public sealed class GetPublicHolidaysQueryHandler
    : IHandler<GetPublicHolidaysQuery, IReadOnlyList<PublicHolidayDto>>
{
    private readonly IPublicHolidayRepository _holidays;

    public GetPublicHolidaysQueryHandler(IPublicHolidayRepository holidays)
    {
        _holidays = holidays;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<PublicHolidayDto>> HandleAsync(
        GetPublicHolidaysQuery query,
        CancellationToken cancellationToken = default)
    {
        var result = new List<PublicHolidayDto>();
        // Both bounds are passed through as given; a null bound leaves that side of the window
        // open, so a query with neither bound lists every holiday.
        IReadOnlyList<Domain.Entities.PublicHoliday> holidays = await _holidays
            .ListAsync(query.From, query.To, cancellationToken);

        // Holidays are sorted here by start date, whatever order the repository returns them in.
        result.AddRange(holidays.OrderBy(h => h.StartDate).Select(PublicHolidayDto.FromEntity));
        // An empty window yields an empty read-only list, not null.
        return result.AsReadOnly();
    }
}
