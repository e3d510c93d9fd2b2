/*
 * Builds headcount statistics for one day. The employee repository supplies staff, filtered by
 * ActiveOnly, and the handler keeps those hired on or before that day. It then works out each
 * person's age and seniority in whole years and groups labels into slices with counts and
 * percentages. Gender, age and seniority slices follow fixed label orders, while contract type and
 * department slices are ranked by count.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Queries;

/// <summary>
/// Handles <see cref="GetHeadcountStatsQuery"/>: the <em>registered</em> headcount (every employee
/// with a hire date at or before the day asked) and its breakdowns — gender (unknown shown), age and
/// seniority brackets, contract type, department. A person hired 5 June counts in their June 30 report.
/// Age counts birthdays passed on that day; age brackets are cut at 25 / 30 / 40 / 50 / 60 and
/// seniority at 1 / 5 / 10 / 20 years.
/// </summary>
public sealed class GetHeadcountStatsQueryHandler : IHandler<GetHeadcountStatsQuery, HeadcountStatsDto>
{
    private static readonly (int Min, string Label)[] AgeBands =
    [
        (0, "Moins de 25 ans"), (25, "25 à 29 ans"), (30, "30 à 39 ans"), (40, "40 à 49 ans"), (50, "50 à 59 ans"), (60, "60 ans et plus")
    ];

    private static readonly (int Min, string Label)[] SeniorityBands =
    [
        (0, "Moins de 1 an"), (1, "1 à 4 ans"), (5, "5 à 9 ans"), (10, "10 à 19 ans"), (20, "20 ans et plus")
    ];

    internal const string Unknown = "Non renseigné";

    private readonly IEmployeeRepository employees;

    public GetHeadcountStatsQueryHandler(IEmployeeRepository employees) => this.employees = employees;

    public async Task<HeadcountStatsDto> HandleAsync(GetHeadcountStatsQuery query, CancellationToken cancellationToken = default)
    {
        // The time of day is dropped so the hire-date filter and the year counts compare against
        // midnight of the report day.
        var day = (query.AsOf ?? DateTime.Today).Date;
        var registered = (await employees.ListAsync(query.ActiveOnly, null, cancellationToken))
            .Where(e => e.HireDate <= day)
            .ToList();

        // An employee with no birth date gets a null age, so they land in the Unknown age slice
        // and are left out of the average age.
        var ages = registered.Select(e => e.BirthDate is { } birth ? YearsBetween(birth, day) : (int?)null).ToList();
        var seniority = registered.Select(e => YearsBetween(e.HireDate, day)).ToList();

        // Contract type falls back to the last contract when none covers the day, and to a dash
        // when there are none. Average seniority is 0 with no registered staff, while average age
        // is null when nobody has a birth date.
        return new HeadcountStatsDto(
            day,
            query.ActiveOnly,
            registered.Count,
            Slices(registered.Select(e => e.Sex switch { Sex.Male => "Hommes", Sex.Female => "Femmes", _ => Unknown }), ["Femmes", "Hommes", Unknown]),
            Slices(ages.Select(a => a is { } years ? Band(AgeBands, years) : Unknown), [.. AgeBands.Select(b => b.Label), Unknown]),
            Slices(seniority.Select(s => Band(SeniorityBands, s)), SeniorityBands.Select(b => b.Label).ToArray()),
            Slices(registered.Select(e => (e.ContractOn(day) ?? e.Contracts.LastOrDefault())?.Type.ToString() ?? "—"), null),
            Slices(registered.Select(e => string.IsNullOrWhiteSpace(e.Department) ? "Sans service" : e.Department.Trim()), null),
            ages.Any(a => a.HasValue) ? Math.Round((decimal)ages.Where(a => a.HasValue).Average(a => a!.Value), 1) : null,
            seniority.Count == 0 ? 0 : Math.Round((decimal)seniority.Average(), 1));
    }

    private static int YearsBetween(DateTime from, DateTime day)
    {
        var years = day.Year - from.Year;
        // Subtracts one year while the anniversary is still ahead. For example, born 1990-07-10
        // and day 2024-07-09 gives 34, and day.AddYears(-34) is 1990-07-09, which is earlier than
        // the birth date, so the result is 33.
        return from.Date > day.AddYears(-years) ? years - 1 : years;
    }

    /// <summary>
    /// Takes the last band whose Min is at most value, so bands must stay in ascending Min order; a
    /// value of 27 gives "25 à 29 ans".
    /// </summary>
    private static string Band((int Min, string Label)[] bands, int value)
        => bands.Last(b => value >= b.Min).Label;

    private static IReadOnlyList<HeadcountSliceDto> Slices(IEnumerable<string> names, string[]? order)
    {
        var list = names.ToList();
        // Grouping ignores case under the current culture, so "RH" and "rh" form one slice,
        // labelled with the group's key.
        var grouped = list.GroupBy(n => n, StringComparer.CurrentCultureIgnoreCase)
            .Select(g => (Value: g.Key, Count: g.Count()));

        // With an order, slices follow their label's index; a label missing from the order gets -1
        // and sorts first. Bands with no one in them produce no slice.
        var ordered = order is null
            ? grouped.OrderByDescending(g => g.Count).ThenBy(g => g.Value, StringComparer.CurrentCultureIgnoreCase)
            : grouped.OrderBy(g => Array.IndexOf(order, g.Value));

        // An empty list yields no groups, so the division never runs with a zero count; 3 of 8
        // people gives 37.5.
        return ordered.Select(g => new HeadcountSliceDto(g.Value, g.Count, Math.Round(100m * g.Count / list.Count, 1))).ToList();
    }
}
