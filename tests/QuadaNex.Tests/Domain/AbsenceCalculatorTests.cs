/*
 * AbsenceCalculator.UnpaidDays is checked on a single unpaid leave day taken in the morning only,
 * with a week pattern where Wednesday is a full working day.
 */
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Tests.Domain;

public class AbsenceCalculatorTests
{
    [Fact]
    public void Half_day_absence_counts_half_a_day()
    {
        // Semaine : lundi à vendredi entiers, samedi demi-journée, dimanche repos.
        DayStatus[] week =
        [
            DayStatus.FullDay, DayStatus.FullDay, DayStatus.FullDay, DayStatus.FullDay, DayStatus.FullDay,
            DayStatus.HalfDay, DayStatus.Off,
        ];
        // Mercredi 15 janvier 2025, matin seulement, non payé.
        var absence = new Absence(Guid.NewGuid(), Guid.NewGuid(), AbsenceType.UnpaidLeave,
            new DateTime(2025, 1, 15), new DateTime(2025, 1, 15), HalfDay.Morning, null);

        // The absence falls inside the January 2025 range given to the calculator.
        var days = AbsenceCalculator.UnpaidDays([absence], week, [], new DateTime(2025, 1, 1), new DateTime(2025, 1, 31));

        // Half of a full Wednesday counts as 0.5 day.
        Assert.Equal(0.5m, days);
    }
}
