using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Helpers shared by the Exercice and Period use cases: period generation, overlap
/// checking, statutory holidays seeding and the "can the exercice be closed" guard.
/// </summary>
internal static class ExerciceSupport
{
    public static void EnsureNoOverlap(IEnumerable<Exercice> existing, Exercice candidate)
    {
        // Only the first clashing exercice is reported; the candidate should not be in the
        // existing list, or it will clash with itself.
        var clash = existing.FirstOrDefault(e => e.Overlaps(candidate.StartDate, candidate.EndDate));
        if (clash is not null)
        {
            throw new DomainException($"The period of '{candidate.Label}' overlaps the exercice '{clash.Label}'.");
        }
    }

    /// <summary>One accounting period per calendar month covered by the exercice.</summary>
    public static IReadOnlyList<Period> BuildPeriods(Exercice exercice)
    {
        var periods = new List<Period>();
        // Starts on the first of the start month so a mid-month start still gets that month; e.g.
        // 15 Mar to 14 Mar next year yields 13 periods, March counted twice by calendar month.
        var month = new DateTime(exercice.StartDate.Year, exercice.StartDate.Month, 1);
        // Order is 1-based and follows calendar month order.
        var order = 1;
        while (month <= exercice.EndDate)
        {
            periods.Add(new Period(exercice.CompanyId, exercice.Id, month.Year, month.Month, order++));
            month = month.AddMonths(1);
        }

        return periods;
    }

    /// <summary>
    /// Adds the statutory holidays of the exercice's dates that are missing from the
    /// per-company calendar. Returns the number added.
    /// </summary>
    public static async Task<int> AddStatutoryHolidaysAsync(
        Exercice exercice,
        IPublicHolidayRepository holidays,
        Guid companyId,
        CancellationToken cancellationToken)
    {
        var existing = await holidays.ListAsync(exercice.StartDate, exercice.EndDate, cancellationToken);
        var missing = StatutoryHolidays
            .Between(exercice.StartDate, exercice.EndDate)
            .Where(h => existing.All(e => e.StartDate != h.StartDate))
            .ToList();

        foreach (var h in missing)
        {
            await holidays.SaveAsync(new PublicHoliday(companyId, h.Label, h.StartDate, h.EndDate), cancellationToken);
        }

        return missing.Count;
    }

    /// <summary>
    /// An exercice can only be closed once every open period has all its payslips validated;
    /// the open periods are then closed.
    /// </summary>
    public static async Task EnsureClosableAsync(
        Exercice exercice,
        IPeriodRepository periods,
        IPayslipRepository payslips,
        CancellationToken cancellationToken)
    {
        var all = await periods.ListByExerciceAsync(exercice.Id, cancellationToken);
        foreach (var period in all.Where(p => p.IsOpen))
        {
            var notValidated = await payslips.CountEditableAsync(period.Id, cancellationToken);
            if (notValidated > 0)
            {
                throw new DomainException(
                    $"{notValidated} payslip(s) of {period.Label} are not validated yet: the exercice '{exercice.Label}' cannot be closed.");
            }
        }

        // The open periods are re-read after the check loop, so none is closed unless every open
        // period passed; a DomainException above leaves all periods untouched.
        var toClose = all.Where(p => p.IsOpen).ToList();
        foreach (var period in toClose)
        {
            period.Close();
        }

        // Skips the save call when every period was already closed.
        if (toClose.Count > 0)
        {
            await periods.SaveRangeAsync(toClose, cancellationToken);
        }
    }
}
