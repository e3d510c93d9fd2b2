using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.Payroll;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Application.Commands;

/// <summary>Reprise des bulletins de l'ancien logiciel, repris tels quels.</summary>
public sealed record ImportLegacyPayslipsCommand(IReadOnlyList<LegacyPayslipRow> Rows);

/// <summary>
/// Handler de <see cref="ImportLegacyPayslipsCommand"/> : chaque ligne est rattachée au salarié par
/// son matricule et à la période par son année et son mois ; un bulletin validé devient un bulletin
/// repris (<see cref="Payslip.FromLegacy"/>), un bulletin non validé un brouillon à calculer, avec son
/// avance et les montants de ses rubriques et organismes retrouvés par leur libellé.
/// </summary>
public sealed class ImportLegacyPayslipsCommandHandler(
    IPayslipRepository payslips,
    IEmployeeRepository employees,
    IExerciceRepository exercices,
    IPeriodRepository periods,
    IEarningRepository earnings,
    IFundRepository funds,
    INumberingPolicyRepository policies,
    ICompanyScopeProvider companyScope) : IHandler<ImportLegacyPayslipsCommand, ImportLegacyPayslipsResultDto>
{
    public async Task<ImportLegacyPayslipsResultDto> HandleAsync(ImportLegacyPayslipsCommand command, CancellationToken cancellationToken = default)
    {
        // Numbers are matched ignoring case, and the row's number is trimmed. Two employees whose
        // numbers differ only by case make ToDictionary throw before any row is read.
        var staff = (await employees.ListAsync(false, null, cancellationToken))
            .ToDictionary(e => e.Number, StringComparer.OrdinalIgnoreCase);
        // The periods of every exercice are loaded once, so each row's period is found in memory
        // by year and month. When two periods share a month, the first one found is used.
        var allPeriods = new List<Period>();
        foreach (var exercice in await exercices.ListAsync(cancellationToken))
            allPeriods.AddRange(await periods.ListByExerciceAsync(exercice.Id, cancellationToken));
        // Grouping before ToDictionary keeps the first earning or fund of a repeated label instead
        // of throwing on the duplicate key.
        var earningsByLabel = (await earnings.ListAsync(false, cancellationToken))
            .GroupBy(e => e.Label, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
        var fundsByLabel = (await funds.ListAsync(false, cancellationToken))
            .GroupBy(f => f.Label, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        int created = 0, skipped = 0, drafts = 0;
        var failures = new List<string>();
        foreach (var row in command.Rows)
        {
            // A month of 3 shows as 03, so every failure message names the employee and the month
            // in the same form.
            var label = $"{row.EmployeeNumber} {row.Month:00}/{row.Year}";
            if (!staff.TryGetValue(row.EmployeeNumber.Trim(), out var employee))
            {
                failures.Add($"{label} : salarié introuvable.");
                continue;
            }
            var period = allPeriods.FirstOrDefault(p => p.Year == row.Year && p.Month == row.Month);
            if (period is null)
            {
                failures.Add($"{label} : aucune période pour ce mois.");
                continue;
            }
            // A payslip already present for the same employee, period and fortnight counts as
            // skipped, not failed, so running the import again adds no duplicate.
            if (await payslips.ExistsAsync(employee.Id, period.Id, row.Fortnight, cancellationToken))
            {
                skipped++;
                continue;
            }
            try
            {
                var number = await NumberingSupport.ReserveAsync(policies, companyScope, NumberingType.Payslip, "BP", cancellationToken);
                // A validated row keeps its stored amounts. Any other row becomes a draft whose
                // earning and fund items are kept only when their label matches an existing
                // earning or fund; unmatched items are dropped without a failure, and fund
                // employer amounts start at zero.
                var payslip = row.Validated
                    ? Payslip.FromLegacy(companyScope.CurrentCompanyId, number, employee.Id, period.Id, row.Fortnight,
                        ResultOf(row, earningsByLabel, fundsByLabel), row.Paid, companyScope.CurrentUserId)
                    : new Payslip(companyScope.CurrentCompanyId, number, employee.Id, period.Id, row.Fortnight,
                        PayslipInputs.Empty with
                        {
                            Advance = row.Advance,
                            Earnings = (row.EarningItems ?? []).Where(i => earningsByLabel.ContainsKey(i.Label))
                                .Select(i => new EarningEntry(earningsByLabel[i.Label].Id, i.Amount)).ToList(),
                            Funds = (row.FundItems ?? []).Where(i => fundsByLabel.ContainsKey(i.Label))
                                .Select(i => new FundEntry(fundsByLabel[i.Label].Id, i.Amount, 0m)).ToList(),
                        });
                await payslips.SaveAsync(payslip, cancellationToken);
                created++;
                // Drafts are counted in created as well, so drafts is a subset of created, not an
                // addition to it.
                if (!row.Validated) drafts++;
            }
            catch (DomainException ex)
            {
                failures.Add($"{label} : {ex.Message}");
            }
        }
        return new ImportLegacyPayslipsResultDto(created, skipped, failures, drafts);
    }

    /// <summary>
    /// Le résultat tel qu'il était stocké : montants repris, lignes des rubriques et des cotisations ;
    /// une ligne porte le code de sa rubrique ou de son fonds (EARNING:code, FUND:code), comme au calcul.
    /// </summary>
    private static PayrollResult ResultOf(LegacyPayslipRow r, Dictionary<string, Earning> earningsByLabel, Dictionary<string, Fund> fundsByLabel)
    {
        var earnings = r.EarningItems ?? [];
        var funds = r.FundItems ?? [];
        // The CNSS line carries the capped base and the AMO line the full base; both hold only the
        // employee amount, with the employer side at zero.
        var lines = new List<PayrollLine>
        {
            new("CNSS", "CNSS", LineCategory.Contribution, r.CnssCeilinged, 0m, r.CnssEmployee, 0m),
            new("AMO", "AMO", LineCategory.Contribution, r.CnssBase, 0m, r.AmoEmployee, 0m),
        };
        // An item whose label matches no earning keeps its label as the code, so the line becomes
        // "EARNING:" followed by that label.
        lines.AddRange(earnings.Select(i => new PayrollLine("EARNING:" + (earningsByLabel.GetValueOrDefault(i.Label)?.Code ?? i.Label), i.Label, LineCategory.Earning, 0m, 0m, i.Amount, 0m)));
        lines.AddRange(funds.Select(i => new PayrollLine("FUND:" + (fundsByLabel.GetValueOrDefault(i.Label)?.Code ?? i.Label), i.Label, LineCategory.Contribution, 0m, 0m, i.Amount, 0m)));
        // Bonus and indemnity are merged into one amount, and the funds total is the sum of the
        // items. The net before rounding is Net minus Round, for example 3000 - 0.40 = 2999.60.
        // The snapshot is all zeros.
        return new PayrollResult(
            r.PaidDays, r.BaseSalary, r.Overtime, r.Seniority, r.Bonus + r.Indemnity, r.Gross,
            r.CnssBase, r.CnssCeilinged, r.CnssEmployee, r.AmoEmployee, r.TaxableGross, r.ProfessionalExpenses,
            r.NetTaxable, r.IncomeTax, r.Css, funds.Sum(i => i.Amount), r.Advance, r.Net - r.Round, r.Round, r.Net,
            r.EmployerContributions, r.TotalDeductions, lines,
            new PayrollSnapshot(0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m));
    }
}
