/*
 * Test factories: Period builds a 2025 month, and Slip builds a calculated payslip with four lines
 * and a matching PayrollResult whose net is derived from the other amounts. The printing and
 * statement tests use them.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Client.Tests.Printing;

/// <summary>Des bulletins calculés écrits à la main : brut, CNSS, AMO, IR et avance ; le net s'en déduit.</summary>
internal static class Slips
{
    /// <summary>
    /// The end date is the first of the next month minus one day, so month 2 ends on 28 February
    /// 2025.
    /// </summary>
    public static PeriodDto Period(int month, string label) =>
        new(Guid.NewGuid(), Guid.Empty, 2025, month, month, PeriodStatus.Open, label,
            new DateTime(2025, month, 1), new DateTime(2025, month, 1).AddMonths(1).AddDays(-1));

    public static PayslipDto Slip(Guid employeeId, string number, string name, PeriodDto period,
        decimal gross, decimal cnss, decimal amo, decimal incomeTax, decimal advance = 0m)
    {
        // For example 4000 − 179.20 − 90.40 − 0 − 500 = 3230.40.
        var net = gross - cnss - amo - incomeTax - advance;
        PayrollLine[] lines =
        [
            new("BASE", "Salaire de base", LineCategory.Earning, gross, 0m, gross, 0m),
            new("CNSS", "CNSS", LineCategory.Contribution, gross, 4.48m, cnss, 0m),
            new("AMO", "AMO", LineCategory.Contribution, gross, 2.26m, amo, 0m),
            new("IR", "Impôt sur le revenu", LineCategory.Tax, 0m, 0m, incomeTax, 0m),
        ];
        // Paid days are fixed at 26, so two months summed per employee give 52. The total withheld
        // passed here is cnss + amo + incomeTax, without the advance.
        var result = new PayrollResult(26m, gross, 0m, 0m, 0m, gross, gross, gross, cnss, amo, gross - cnss - amo, 0m, 0m,
            incomeTax, 0m, 0m, advance, net, 0m, net, 0m, cnss + amo + incomeTax, lines,
            new PayrollSnapshot(0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m));
        // The slip number is "B" + employee number + "-" + month, for example "B0042-1". Every
        // slip is Calculated with the same "etag".
        return new PayslipDto(Guid.NewGuid(), "B" + number + "-" + period.Month, employeeId, number, name, period.Id, period.Label, 0,
            PayslipStatus.Calculated, PayslipInputs.Empty, result, null, null, null, "etag");
    }
}
