using System.Globalization;
using System.Text;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Application.Commands;

/// <summary>Met à jour en un lot les variables du mois des bulletins d'une période (import Excel).</summary>
public sealed class ImportPayslipVariablesCommandHandler(
    IPayslipRepository payslips,
    IEmployeeRepository employees,
    IPeriodRepository periods,
    IProfileRepository profiles,
    ILegalParametersRepository legal,
    IEarningRepository earnings,
    IFundRepository funds,
    IAbsenceRepository absences,
    IPublicHolidayRepository holidays,
    ILoanRepository loans,
    IHomeLoanRepository homeLoans,
    ICompanyScopeProvider companyScope) : IHandler<ImportPayslipVariablesCommand, ImportPayslipVariablesResultDto>
{
    /// <summary>Les taux d'heures supplémentaires repris de l'import (25, 50 et 100).</summary>
    private static readonly decimal[] OvertimeRates = [25, 50, 100];

    public async Task<ImportPayslipVariablesResultDto> HandleAsync(ImportPayslipVariablesCommand command, CancellationToken cancellationToken = default)
    {
        // The period is looked up within the current company and must be open before any row is
        // read, so a closed period rejects the whole import rather than individual rows.
        var period = await PayslipSupport.GetPeriodAsync(periods, command.PeriodId, companyScope.CurrentCompanyId, cancellationToken);
        PayslipSupport.EnsurePeriodOpen(period);

        var staff = (await employees.ListAsync(false, null, cancellationToken)).ToDictionary(e => e.Number, StringComparer.OrdinalIgnoreCase);
        // Payslips of the period, and of the fortnight when one is given, are keyed by employee
        // id, so each spreadsheet row resolves to at most one payslip.
        var slips = (await payslips.ListByPeriodAsync(period.Id, command.Fortnight, cancellationToken)).ToDictionary(p => p.EmployeeId);
        // Holds the employee numbers already handled, compared without case, so rows "a12" and
        // "A12" count as the same employee.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        var updated = 0;
        // Built once and passed to every payslip calculation in the loop below.
        var lookups = new PayslipLookups(profiles, legal, earnings, funds, periods, absences, holidays, loans, homeLoans, payslips, true);
        var failures = new List<string>();
        // Column titles are matched to catalog earnings once for the whole import, so an unknown
        // or ambiguous column is reported once rather than on every row.
        var columns = await EarningColumnsAsync(command.Rows, failures, cancellationToken);
        foreach (var row in command.Rows)
        {
            // A row with a missing or blank employee number is skipped without adding a failure
            // message.
            var number = (row.EmployeeNumber?.Trim()) ?? string.Empty;
            if (number.Length == 0)
            {
                continue;
            }

            // The first row for an employee is applied and later rows are reported and ignored,
            // whatever they contain.
            if (!seen.Add(number))
            {
                failures.Add($"{number} : deux lignes pour le même salarié, la première seule est prise en compte.");
                continue;
            }

            if (!staff.TryGetValue(number, out var employee))
            {
                failures.Add($"{number} : aucun salarié avec ce matricule.");
                continue;
            }

            if (!slips.TryGetValue(employee.Id, out var payslip))
            {
                failures.Add($"{number} {employee.FullName} : pas de bulletin pour cette période (créez d'abord les bulletins).");
                continue;
            }

            // Only Draft or Calculated payslips are changed; any other status is reported and left
            // untouched.
            if (payslip.Status is not (PayslipStatus.Draft or PayslipStatus.Calculated))
            {
                failures.Add($"{number} {employee.FullName} : bulletin validé, il n'est plus modifiable.");
                continue;
            }

            // Each row is applied, recalculated and saved on its own. A DomainException records a
            // failure for this row only, and rows saved before it stay saved. If the calculation
            // throws, the save is skipped. Other exception types are not caught here and end the
            // import.
            try
            {
                payslip.ChangeInputs(Apply(payslip.Inputs, row, columns));
                await PayslipSupport.CalculateAsync(payslip, employee, period, profiles, legal, earnings, funds, payslips, periods, absences, holidays, loans, homeLoans, cancellationToken, lookups);
                await payslips.SaveAsync(payslip, cancellationToken);
                updated++;
            }
            catch (Domain.Exceptions.DomainException ex)
            {
                failures.Add($"{number} {employee.FullName} : {ex.Message}");
            }
        }

        // updated counts saved payslips. failures lists the column messages first, then the row
        // messages in row order.
        return new ImportPayslipVariablesResultDto(updated, failures);
    }

    /// <summary>Le code ou le libellé du catalogue rattaché à chaque colonne des primes ou indemnités tapées.</summary>
    private async Task<Dictionary<string, Earning>> EarningColumnsAsync(IReadOnlyList<PayslipVariableRow> rows, List<string> failures, CancellationToken cancellationToken)
    {
        // Titles are made distinct on the exact key, so "Prime" and "prime " are checked
        // separately but can both map to the same earning.
        var titles = rows.Where(r => r.Earnings is not null).SelectMany(r => r.Earnings!).Select(e => e.Key).Distinct().ToList();
        var columns = new Dictionary<string, Earning>();
        if (titles.Count == 0)
        {
            return columns;
        }

        var catalog = await earnings.ListAsync(true, cancellationToken);
        foreach (var title in titles)
        {
            var key = Normalize(title);
            // A title that normalizes to an empty string matches nothing. Otherwise a catalog
            // entry matches on either its code or its label, so two entries whose code and label
            // collide make the title ambiguous.
            var matches = key.Length == 0 ? [] : catalog.Where(e => Normalize(e.Code) == key || Normalize(e.Label) == key).ToList();
            if (matches.Count == 1)
            {
                columns[title] = matches[0];
            }
            else if (matches.Count == 0)
            {
                failures.Add($"Colonne « {title.Trim()} » : aucune prime ni indemnité active de ce nom dans le catalogue, la colonne est ignorée.");
            }
            else
            {
                failures.Add($"Colonne « {title.Trim()} » : {matches.Count} primes ou indemnités portent ce nom ({string.Join(", ", matches.Select(e => e.Code))}), la colonne est ignorée.");
            }
        }

        return columns;
    }

    /// <summary>Minuscule, sans accent ni ponctuation, pour comparer un titre de colonne à un code ou un libellé.</summary>
    private static string Normalize(string? text)
    {
        var builder = new StringBuilder();
        // FormD splits an accented letter into its base letter plus a combining mark, which the
        // loop then drops. For example, "Prime d'été" becomes "primedete".
        var normalized = (text ?? string.Empty).Normalize(NormalizationForm.FormD);
        foreach (var character in normalized)
        {
            // Only letters and digits are kept, so spaces, apostrophes and punctuation do not
            // affect matching.
            if (CharUnicodeInfo.GetUnicodeCategory(character) != UnicodeCategory.NonSpacingMark && char.IsLetterOrDigit(character))
            {
                builder.Append(char.ToLowerInvariant(character));
            }
        }

        return builder.ToString();
    }

    /// <summary>Rejoue sur les saisies les colonnes présentes dans la ligne, le reste est gardé tel quel.</summary>
    private static PayslipInputs Apply(PayslipInputs inputs, PayslipVariableRow row, IReadOnlyDictionary<string, Earning> columns)
    {
        var earningsList = inputs.Earnings.ToList();
        foreach (var (title, amount) in row.Earnings ?? new Dictionary<string, decimal?>())
        {
            if (columns.TryGetValue(title, out var earning))
            {
                // A recognized column always removes the earning's existing entry, even when the
                // cell is empty, zero or negative. Only a positive amount adds the entry back.
                earningsList.RemoveAll(e => e.EarningId == earning.Id);
                if (amount is > 0)
                {
                    // For an earning computed as a percentage of a base, the amount is stored as
                    // 0, so the typed value only marks the earning as present.
                    earningsList.Add(new EarningEntry(earning.Id, earning.PercentOfBase is null ? amount.Value : 0));
                }
            }
        }

        // The cells line up by position with OvertimeRates: 25, 50, then 100.
        decimal?[] given = [row.Overtime25, row.Overtime50, row.Overtime100];
        // Existing overtime is kept only for rates whose cell is null. A cell holding any value,
        // even 0, drops the old entry, so Overtime50 = 0 clears the 50% hours and adds nothing
        // back.
        var overtime = inputs.Overtime
            .Where(o => !OvertimeRates.Zip(given).Any(x => x.Second is not null && x.First == o.Rate))
            .ToList();
        foreach (var (rate, hours) in OvertimeRates.Zip(given))
        {
            if (hours is > 0)
            {
                overtime.Add(new OvertimeEntry(rate, hours.Value));
            }
        }

        // Scalar cells left null keep their previous value. Overtime is re-sorted by rate, and
        // earnings that the row did not name keep their order.
        return inputs with
        {
            UnpaidDays = row.UnpaidDays ?? inputs.UnpaidDays,
            WorkedHolidays = row.WorkedHolidays ?? inputs.WorkedHolidays,
            DaysWorked = row.DaysWorked ?? inputs.DaysWorked,
            HoursWorked = row.HoursWorked ?? inputs.HoursWorked,
            Advance = row.Advance ?? inputs.Advance,
            Overtime = [.. overtime.OrderBy(o => o.Rate)],
            Earnings = earningsList,
        };
    }
}
