using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Application.Commands;

/// <summary>Valide ou déverrouille un bulletin.</summary>
public sealed record ChangePayslipStatusCommand(Guid Id, PayslipAction Action, string? Etag = null);

/// <summary>Handler de <see cref="ChangePayslipStatusCommand"/>.</summary>
public sealed class ChangePayslipStatusCommandHandler(
    IPayslipRepository payslips, IEmployeeRepository employees, IPeriodRepository periods, ILoanRepository loans,
    ICompanyScopeProvider companyScope) : IHandler<ChangePayslipStatusCommand, PayslipDto>
{
    public async Task<PayslipDto> HandleAsync(ChangePayslipStatusCommand command, CancellationToken cancellationToken = default)
    {
        var payslip = await payslips.GetByIdAsync(command.Id, cancellationToken);
        if (payslip is null || payslip.CompanyId != companyScope.CurrentCompanyId)
            throw new DomainException("The payslip does not exist.");
        // Verrou optimiste du contrôleur : refuser de valider un bulletin modifié entre-temps.
        if (command.Etag is not null && command.Etag != payslip.Etag)
            throw new DomainException("This payslip was modified in the meantime by another user: reload it and start again.");
        var period = await PayslipSupport.GetPeriodAsync(periods, payslip.PeriodId, companyScope.CurrentCompanyId, cancellationToken);
        PayslipSupport.EnsurePeriodOpen(period);
        var employee = await employees.GetByIdAsync(payslip.EmployeeId, cancellationToken)
            ?? throw new DomainException("The employee does not exist.");

        // Remboursements des prêts à la validation : la part de chaque prêt est constatée
        // à la validation du bulletin. Calculés AVANT d'appliquer le statut (le bulletin est
        // encore éditable) et contrôlés contre la retenue calculée sur le bulletin.
        IReadOnlyList<(Loan Loan, decimal Amount)> due = [];
        // Repayments due are computed before Apply, while the payslip is still editable. If their
        // sum differs from the stored LoanDeduction, e.g. 150 due against 100 deducted, validation
        // is refused until recalculation.
        if (command.Action == PayslipAction.Validate)
        {
            due = await LoanSupport.DueAsync(loans, payslip.EmployeeId, period.EndDate, payslip.Id, cancellationToken);
            if (due.Sum(x => x.Amount) != payslip.LoanDeduction)
                throw new DomainException("Les prêts ou avances de ce salarié ont changé depuis le calcul du bulletin : recalculez-le avant de le valider.");
        }

        // Status is applied and saved before the repayments are written, so a failure while adding
        // repayments leaves a validated payslip with no recorded repayments.
        payslip.Apply(command.Action, companyScope.CurrentUserId);
        await payslips.SaveAsync(payslip, cancellationToken);
        // Repayments are dated at the period end and tied to the payslip id, which is what lets
        // BackToCalculated remove them all in one call.
        if (command.Action == PayslipAction.Validate)
            await loans.AddRepaymentsAsync(due.Select(x => new LoanRepayment(Guid.NewGuid(), x.Loan.Id, payslip.Id, period.EndDate, x.Amount)), cancellationToken);
        else if (command.Action == PayslipAction.BackToCalculated)
            await loans.RemoveRepaymentsAsync(payslip.Id, cancellationToken);  // déverrouillage : plus de créance constatée
        var saved = await payslips.GetByIdAsync(payslip.Id, cancellationToken) ?? payslip;
        return PayslipDto.FromEntity(saved, employee, period);
    }
}
