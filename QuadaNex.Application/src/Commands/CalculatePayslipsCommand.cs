using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Recalcule en lot tous les bulletins ouverts (<c>editable</c>) d'une période
/// (bulletin unique ou quinzaine), ou seulement ceux fournis.
/// </summary>
public sealed record CalculatePayslipsCommand(
    Guid PeriodId,
    IReadOnlyList<Guid>? PayslipIds = null,
    int? Fortnight = null);

/// <summary>
/// Handler de <see cref="CalculatePayslipsCommand"/> : un bulletin en échec (ex. profil
/// absent) n'interrompt pas le lot — il est rapporté dans le résultat.
/// </summary>
public sealed class CalculatePayslipsCommandHandler(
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
    ICompanyScopeProvider companyScope) : IHandler<CalculatePayslipsCommand, CalculatePayslipsResultDto>
{
    public async Task<CalculatePayslipsResultDto> HandleAsync(CalculatePayslipsCommand command, CancellationToken cancellationToken = default)
    {
        var period = await PayslipSupport.GetPeriodAsync(periods, command.PeriodId, companyScope.CurrentCompanyId, cancellationToken);
        PayslipSupport.EnsurePeriodOpen(period);
        // A null PayslipIds means every payslip of the period; an empty list matches none, and ids
        // from other periods are ignored because filtering runs on the period's own list.
        var wanted = command.PayslipIds?.ToHashSet();
        var all = await payslips.ListByPeriodAsync(period.Id, command.Fortnight, cancellationToken);
        var targets = all.Where(p => wanted is null || wanted.Contains(p.Id)).ToList();
        // Employees are fetched in one call for the whole batch; a payslip whose employee is
        // missing fails individually below rather than stopping the batch.
        var employeesById = (await employees.ListByIdsAsync(targets.Select(p => p.EmployeeId).Distinct().ToList(), cancellationToken))
            .ToDictionary(e => e.Id);

        // Jeux de base préchargés une fois pour tout le lot :
        // le lot ne relit plus la legislation, les cotisations, etc. pour chaque bulletin.
        var lookups = new PayslipLookups(
            profiles, legal, earnings, funds, periods, absences, holidays,
            loans, homeLoans, payslips, batch: true);

        var calculated = 0;
        var skipped = 0;
        var failures = new List<string>();
        // Processing in ordinal order of employee number keeps the failure list stable between
        // runs; payslips with no employee sort first because their key is null.
        foreach (var payslip in targets.OrderBy(p => employeesById.GetValueOrDefault(p.EmployeeId)?.Number, StringComparer.Ordinal))
        {
            // Non-editable payslips are counted as skipped, not as failures, so calculated +
            // skipped + failures equals the number of targets.
            if (!payslip.IsEditable)
            {
                skipped++;      // déjà validé ou payé : on ne touche pas
                continue;
            }
            var employee = employeesById.GetValueOrDefault(payslip.EmployeeId);
            try
            {
                if (employee is null)
                    throw new DomainException("The employee does not exist.");
                // Only DomainException is caught; any other exception aborts the batch, leaving
                // earlier payslips already saved.
                await PayslipSupport.CalculateAsync(payslip, employee, period, profiles, legal, earnings, funds, payslips, periods, absences, holidays, loans, homeLoans, cancellationToken, lookups);
                await payslips.SaveAsync(payslip, cancellationToken);
                calculated++;
            }
            catch (DomainException ex)
            {
                // Trim removes the leading space when the employee is null, giving just ":
                // message".
                failures.Add($"{employee?.Number} {employee?.FullName} : {ex.Message}".Trim());
            }
        }
        return new CalculatePayslipsResultDto(calculated, skipped, failures);
    }
}
