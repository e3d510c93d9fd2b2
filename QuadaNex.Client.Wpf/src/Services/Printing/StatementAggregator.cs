namespace QuadaNex.Client.Wpf.Services.Printing;

using QuadaNex.Application.Dto;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;

/// <summary>
/// Fusionne les bulletins d'un relevé en une ligne du tableau par mois ou par salarié, où le montant
/// de chaque rubrique est le total des bulletins regroupés.
/// </summary>
internal static class StatementAggregator
{
    /// <summary>Fusionne les bulletins du relevé en lignes selon sa mise en page.</summary>
    public static IReadOnlyList<PayslipDto> Aggregate(IReadOnlyList<PayslipDto> payslips, StatementRange range)
    {
        // A single-period statement is printed as is, one row per payslip.
        if (range.IsSingle)
        {
            return payslips;
        }

        // Rows follow the order of range.Periods. A period with no payslips gives no row, and
        // payslips of periods outside the range are left out.
        if (range.Layout == StatementLayout.ByMonth)
        {
            // Une ligne par mois : total des bulletins de la période.
            return
            [
                .. range.Periods
                    .Select(period => (Period: period, Group: payslips.Where(s => s.PeriodId == period.Id).ToList()))
                    .Where(group => group.Group.Count > 0)
                    .Select(group => Sum(group.Group, string.Empty, group.Period.Label, Guid.Empty, group.Period.Label)),
            ];
        }

        var byEmployee = new List<PayslipDto>();
        // One row per employee, named after the first payslip of the group. Rows are sorted by
        // employee number, ignoring case.
        foreach (var group in payslips.GroupBy(p => p.EmployeeId))
        {
            var first = group.First();
            byEmployee.Add(Sum([.. group], first.EmployeeNumber, first.EmployeeName, first.EmployeeId, range.Label));
        }
        return [.. byEmployee.OrderBy(p => p.EmployeeNumber, StringComparer.OrdinalIgnoreCase)];
    }

    /// <summary>Addition des bulletins d'un même regroupement.</summary>
    private static PayslipDto Sum(
        IReadOnlyList<PayslipDto> slips, string number, string name, Guid employeeId, string periodLabel)
    {
        // This list is never empty, because callers only pass non-empty groups. The code relies on
        // that when it reads results[0] and slips[0].
        var results = slips.Select(s => s.Result).ToList();
        decimal Total(Func<PayrollResult, decimal> pick) => results.Sum(pick);

        // Lignes fusionnées par code : on reprend un libellé stable, on additionne les montants.
        var lines = slips.SelectMany(s => s.Result.Lines)
            .GroupBy(l => l.Code)
            .Select(g => g.First() with
            {
                Base = g.Sum(l => l.Base),
                EmployeeAmount = g.Sum(l => l.EmployeeAmount),
                EmployerAmount = g.Sum(l => l.EmployerAmount),
                Rate = g.Select(l => l.Rate).Distinct().Count() == 1 ? g.First().Rate : 0m,
            })
            .ToList<PayrollLine>();

        // Fields not listed here, such as the snapshot, keep the first payslip's values.
        var aggregated = results[0] with
        {
            PaidDays = Total(r => r.PaidDays),
            BaseSalary = Total(r => r.BaseSalary),
            OvertimeAmount = Total(r => r.OvertimeAmount),
            SeniorityAmount = Total(r => r.SeniorityAmount),
            EarningsAmount = Total(r => r.EarningsAmount),
            GrossSalary = Total(r => r.GrossSalary),
            CnssBase = Total(r => r.CnssBase),
            CnssCeilinged = Total(r => r.CnssCeilinged),
            CnssEmployee = Total(r => r.CnssEmployee),
            AmoEmployee = Total(r => r.AmoEmployee),
            TaxableGross = Total(r => r.TaxableGross),
            ProfessionalExpenses = Total(r => r.ProfessionalExpenses),
            NetTaxable = Total(r => r.NetTaxable),
            IncomeTax = Total(r => r.IncomeTax),
            Css = Total(r => r.Css),
            FundsEmployee = Total(r => r.FundsEmployee),
            Advance = Total(r => r.Advance),
            NetBeforeRounding = Total(r => r.NetBeforeRounding),
            Rounding = Total(r => r.Rounding),
            NetSalary = Total(r => r.NetSalary),
            EmployerContributions = Total(r => r.EmployerContributions),
            TotalDeductions = Total(r => r.TotalDeductions),
            ExpenseBase = Total(r => r.ExpenseBase),
            Lines = lines,
        };

        // Statut du relevé : calculé dès qu'un bulletin est en brouillon ou calculé, sinon le plus petit statut.
        var status = slips.Any(s => s.Status is PayslipStatus.Draft or PayslipStatus.Calculated)
            ? PayslipStatus.Calculated
            : slips.Min(s => s.Status);

        // Identity fields are replaced, so the row shows the group, not the first payslip.
        return slips[0] with
        {
            EmployeeNumber = number,
            EmployeeName = name,
            EmployeeId = employeeId,
            PeriodLabel = periodLabel,
            Status = status,
            Result = aggregated,
        };
    }

}
