/*
 * Recomputes an existing payslip from new inputs and saves it. The handler checks the company, the
 * optional Etag and that the period is open. It then replaces the inputs, runs the full
 * calculation in PayslipSupport, saves, and returns a freshly read copy.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Application.Commands;

/// <summary>
/// With a null Etag the concurrency check is skipped, so the last save wins.
/// </summary>
public sealed record SavePayslipCommand(Guid Id, PayslipInputs Inputs, string? Etag = null);

public sealed class SavePayslipCommandHandler(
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
    ICompanyScopeProvider companyScope)
    : IHandler<SavePayslipCommand, PayslipDto>
{
    public async Task<PayslipDto> HandleAsync(SavePayslipCommand command, CancellationToken cancellationToken = default)
    {
        var payslip = await payslips.GetByIdAsync(command.Id, cancellationToken);
        // A payslip of another company gets the same message as an unknown id.
        if (payslip is null || payslip.CompanyId != companyScope.CurrentCompanyId)
        {
            throw new DomainException("The payslip does not exist.");
        }

        if (command.Etag is not null && command.Etag != payslip.Etag)
        {
            throw new DomainException("This payslip was modified in the meantime by another user: reload it and start again.");
        }

        var period = await PayslipSupport.GetPeriodAsync(periods, payslip.PeriodId, companyScope.CurrentCompanyId, cancellationToken);
        PayslipSupport.EnsurePeriodOpen(period);

        var employee = await employees.GetByIdAsync(payslip.EmployeeId, cancellationToken)
            ?? throw new DomainException("The employee does not exist.");

        // The inputs are replaced first, so CalculateAsync works on the payslip already holding
        // them.
        payslip.ChangeInputs(command.Inputs);
        await PayslipSupport.CalculateAsync(payslip, employee, period, profiles, legal, earnings, funds, payslips, periods, absences, holidays, loans, homeLoans, cancellationToken);

        await payslips.SaveAsync(payslip, cancellationToken);

        // Relu après l'enregistrement.
        var reloaded = await payslips.GetByIdAsync(payslip.Id, cancellationToken) ?? payslip;

        // If the re-read returns null, the in-memory payslip is used instead.
        return PayslipDto.FromEntity(reloaded, employee, period);
    }
}
