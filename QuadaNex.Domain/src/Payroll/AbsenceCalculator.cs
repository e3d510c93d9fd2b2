using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Domain.Payroll;

/// <summary>Conversion purement en jours des absences. Aucun acces base de donnees.</summary>
public static class AbsenceCalculator
{
    /// <summary>
    /// Jours d'absence dans la fenetre [from;to], intersectee avec [StartDate;EndDate] de l'absence.
    /// Un jour couvert par un jour ferie n'est pas compte. Une absence en demi-journee compte au plus 0,5 par jour.
    /// </summary>
    public static decimal Days(Absence absence, IReadOnlyList<DayStatus> workingWeek, IReadOnlyList<PublicHoliday> holidays,
        DateTime from, DateTime to)
    {
        decimal days = 0m;
        var firstDay = absence.StartDate > from.Date ? absence.StartDate : from.Date;
        var lastDay = absence.EndDate < to.Date ? absence.EndDate : to.Date;

        for (var day = firstDay; day <= lastDay; day = day.AddDays(1))
        {
            if (holidays.Any(h => day >= h.StartDate && day <= h.EndDate))
                continue;

            var dayDecimal = workingWeek[WeekIndex(day.DayOfWeek)] switch
            {
                DayStatus.HalfDay => 0.5m,
                DayStatus.FullDay => 1.0m,
                _ => 0m
            };

            if (absence.HalfDay != HalfDay.None)
                dayDecimal = Math.Min(dayDecimal, 0.5m);

            days += dayDecimal;
        }

        return days;
    }

    /// <summary>
    /// Jours ouvres de la fenetre [from;to] situes hors de [HireDate;TerminationDate].
    /// </summary>
    public static decimal DaysOutsideEmployment(IReadOnlyList<DayStatus> workingWeek, DateTime hireDate, DateTime? terminationDate, DateTime from, DateTime to)
    {
        decimal days = 0m;
        for (var day = from.Date; day <= to.Date; day = day.AddDays(1))
        {
            if (day >= hireDate.Date && (!terminationDate.HasValue || day <= terminationDate.Value.Date))
                continue;

            days += workingWeek[WeekIndex(day.DayOfWeek)] switch
            {
                DayStatus.HalfDay => 0.5m,
                DayStatus.FullDay => 1.0m,
                _ => 0m
            };
        }
        return days;
    }

    /// <summary>Index du jour dans la semaine de travail : Lundi=0 ... Dimanche=6 a partir de DayOfWeek.</summary>
    public static int WeekIndex(DayOfWeek day) => ((int)day + 6) % 7;

    /// <summary>
    /// Total des jours d'absence non payee sur la periode.
    /// </summary>
    public static decimal UnpaidDays(IEnumerable<Absence> absences, IReadOnlyList<DayStatus> workingWeek, IReadOnlyList<PublicHoliday> holidays,
        DateTime from, DateTime to)
        => absences
            .Where(a => !a.IsPaid)
            .Sum(a => Days(a, workingWeek, holidays, from, to));
}
