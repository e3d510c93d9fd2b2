namespace QuadaNex.Domain.Payroll;

/// <summary>
/// The <b>suggested</b> national holidays the designer offers to import as periods.
/// These are calendar defaults only. Religious dates are computed on the Hijri calendar.
/// </summary>
public static class StatutoryHolidays
{
    /// <summary>Yennayer is offered from this year on.</summary>
    private const int YennayerFirstYear = 2024;

    /// <summary>The fixed civil holidays.</summary>
    private static readonly (string Name, int Month, int Day)[] Civil =
    [
        ("Premier janvier", 1, 1),
        ("Manifeste de l'indépendance", 1, 11),
        ("Fête du Travail", 5, 1),
        ("Fête du Trône", 7, 30),
        ("Journée de Oued Ed-Dahab", 8, 14),
        ("La révolution du Roi et du peuple", 8, 20),
        ("Fête de la jeunesse", 8, 21),
        ("Marche verte", 11, 6),
        ("Fête de l'indépendance", 11, 18)
    ];

    /// <summary>The fixed Hijri holidays, as month/day in the Hijri year.</summary>
    private static readonly (string Name, int Month, int Day, int EndDay)[] Religious =
    [
        ("Premier Moharram", 1, 1, 1),
        ("Aïd al Mawlid Annabawi", 3, 12, 13),
        ("Aïd Al Fitr", 10, 1, 2),
        ("Aïd Al Adha", 12, 10, 11)
    ];

    /// <summary>
    /// Every suggested holiday falling across the given date range, fixed dates for each
    /// year and Hijri dates as they land. Multi-day observances (the Aïds) are one
    /// suggestion spanning both days.
    /// </summary>
    public static IReadOnlyList<HolidaySuggestion> Between(DateTime start, DateTime end)
    {
        // Only the day matters: a time-of-day on the bounds would otherwise drop holidays falling
        // on the first or last date in the final filter.
        start = start.Date;
        end = end.Date;

        var suggestions = new List<HolidaySuggestion>();
        // Every calendar year touched by the range gets its fixed dates; dates outside the range
        // are filtered out at the end.
        for (var year = start.Year; year <= end.Year; year++)
        {
            foreach (var (name, month, day) in Civil)
            {
                var date = new DateTime(year, month, day);
                suggestions.Add(new HolidaySuggestion(name, date, date));
            }

            // Yennayer on 14 January is added only from its first year, so ranges before then
            // never suggest it.
            if (year >= YennayerFirstYear)
            {
                var yennayer = new DateTime(year, 1, 14);
                suggestions.Add(new HolidaySuggestion("Nouvel an amazigh (Yennayer)", yennayer, yennayer));
            }
        }

        var hijri = new System.Globalization.HijriCalendar();
        // HijriCalendar throws outside its supported span, so ranges beyond it get civil holidays
        // only.
        if (start >= hijri.MinSupportedDateTime && end <= hijri.MaxSupportedDateTime)
        {
            // A few Hijri years around the range, because a religious holiday
            // straddling the range's edge would otherwise be missed entirely.
            for (var year = hijri.GetYear(start) - 1; year <= hijri.GetYear(end) + 1; year++)
            {
                foreach (var (name, month, day, endDay) in Religious)
                {
                    // The computed Hijri date follows the calendar's arithmetic and may differ
                    // from the observed moon sighting; these remain suggestions.
                    var startDate = hijri.ToDateTime(year, month, day, 0, 0, 0, 0);
                    // EndDay equal to Day gives a one-day holiday; the Aïds span two consecutive
                    // days.
                    var endDate = hijri.ToDateTime(year, month, endDay, 0, 0, 0, 0);
                    suggestions.Add(new HolidaySuggestion(name, startDate, endDate));
                }
            }
        }

        // Kept when the holiday overlaps the range at all, so a two-day Aïd with one day inside
        // still appears; results are sorted by start date.
        return [.. suggestions.Where(h => h.EndDate >= start && h.StartDate <= end).OrderBy(h => h.StartDate)];
    }
}
