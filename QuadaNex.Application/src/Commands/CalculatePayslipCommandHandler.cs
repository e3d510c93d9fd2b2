/*
 * Recalculates one payslip. It loads the payslip and the period, checks the company, the Etag and
 * that the period is open, and loads the employee. It then hands the work to
 * PayslipSupport.CalculateAsync, saves the result and builds the DTO from a fresh read. Every
 * check runs before any calculation or save.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

/// <summary>Calcule le bulletin d'un salarié (bulletin unique ou première quinzaine) depuis ses salaires.</summary>
public sealed class CalculatePayslipCommandHandler(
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
    ICompanyScopeProvider companyScope) : IHandler<CalculatePayslipCommand, PayslipDto>
{
    public async Task<PayslipDto> HandleAsync(CalculatePayslipCommand command, CancellationToken cancellationToken = default)
    {
        var payslip = await payslips.GetByIdAsync(command.Id, cancellationToken);
        // A payslip of another company is reported exactly like a missing one.
        if (payslip is null || payslip.CompanyId != companyScope.CurrentCompanyId)
            throw new DomainException("The payslip does not exist.");
        // Verrou optimiste : refuser de recalculer un bulletin modifié entre-temps par un autre utilisateur.
        if (command.Etag is not null && command.Etag != payslip.Etag)
            throw new DomainException("This payslip was modified in the meantime by another user: reload it and start again.");
        var period = await PayslipSupport.GetPeriodAsync(periods, payslip.PeriodId, companyScope.CurrentCompanyId, cancellationToken);
        PayslipSupport.EnsurePeriodOpen(period);
        var employee = await employees.GetByIdAsync(payslip.EmployeeId, cancellationToken)
            ?? throw new DomainException("The employee does not exist.");

        // No preloaded lookups are passed here, so each call reads its reference data itself,
        // unlike the batch handler.
        await PayslipSupport.CalculateAsync(payslip, employee, period, profiles, legal, earnings, funds, payslips, periods, absences, holidays, loans, homeLoans, cancellationToken);
        await payslips.SaveAsync(payslip, cancellationToken);
        // The payslip is re-read after saving so the DTO shows what the repository stored; if that
        // read returns null, the in-memory payslip is used instead.
        var saved = await payslips.GetByIdAsync(payslip.Id, cancellationToken) ?? payslip;
        return PayslipDto.FromEntity(saved, employee, period);
    }
}
