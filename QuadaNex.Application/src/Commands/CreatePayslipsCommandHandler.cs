using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Handler de <see cref="CreatePayslipsCommand"/> : l'entrée de chaque paie. Un bulletin par salarié
/// (choisi, ou tous les actifs) sous contrat dans la période ouverte, sauf s'il en a déjà un pour
/// cette période et cette quinzaine ; chaque bulletin est numéroté, reprend au besoin les variables
/// du bulletin précédent, et il est calculé avant d'être enregistré.
/// </summary>
public sealed class CreatePayslipsCommandHandler(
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
    INumberingPolicyRepository policies,
    ICompanyScopeProvider companyScope) : IHandler<CreatePayslipsCommand, CreatePayslipsResultDto>
{
    public async Task<CreatePayslipsResultDto> HandleAsync(CreatePayslipsCommand command, CancellationToken cancellationToken = default)
    {
        var period = await PayslipSupport.GetPeriodAsync(periods, command.PeriodId, companyScope.CurrentCompanyId, cancellationToken);
        PayslipSupport.EnsurePeriodOpen(period);

        var staff = command.EmployeeIds is null
            ? await employees.ListAsync(true, null, cancellationToken)
            : await employees.ListByIdsAsync(command.EmployeeIds, cancellationToken);

        // Le bulletin précédent est celui de la période d'avant dans le même exercice.
        Period? previous = null;
        if (command.CopyPrevious)
            previous = (await periods.ListByExerciceAsync(period.ExerciceId, cancellationToken))
                .FirstOrDefault(p => p.Sequence == period.Sequence - 1);
        var previousInputs = previous is null
            ? new Dictionary<Guid, Domain.ValueObjects.PayslipInputs>()
            : (await payslips.ListByPeriodAsync(previous.Id, command.Fortnight, cancellationToken))
                .GroupBy(p => p.EmployeeId).ToDictionary(g => g.Key, g => g.First().Inputs);

        var lookups = new PayslipLookups(profiles, legal, earnings, funds, periods, absences, holidays,
            loans, homeLoans, payslips, batch: true);

        var created = 0;
        var skipped = 0;
        var failures = new List<string>();
        foreach (var employee in staff.OrderBy(e => e.Number, StringComparer.Ordinal))
        {
            if ((employee.ContractOn(period.EndDate) ?? employee.ContractOn(period.StartDate)) is null
                || await payslips.ExistsAsync(employee.Id, period.Id, command.Fortnight, cancellationToken))
            {
                skipped++;
                continue;
            }
            try
            {
                var number = await NumberingSupport.ReserveAsync(policies, companyScope, NumberingType.Payslip, "BP", cancellationToken);
                var payslip = new Payslip(companyScope.CurrentCompanyId, number, employee.Id, period.Id, command.Fortnight,
                    previousInputs.GetValueOrDefault(employee.Id));
                await PayslipSupport.CalculateAsync(payslip, employee, period, profiles, legal, earnings, funds, payslips, periods,
                    absences, holidays, loans, homeLoans, cancellationToken, lookups);
                await payslips.SaveAsync(payslip, cancellationToken);
                created++;
            }
            catch (DomainException ex)
            {
                failures.Add($"{employee.Number} {employee.FullName} : {ex.Message}");
            }
        }
        return new CreatePayslipsResultDto(created, skipped, failures);
    }
}
