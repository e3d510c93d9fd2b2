/*
 * Deletes a payslip only after checks run in order: it must exist within the current company
 * scope, the payslip itself must allow edits, and its period, looked up under the same company,
 * must be open. A payslip of another company raises the same error as a missing one, so a caller
 * cannot tell the two cases apart.
 */
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

// A payslip removed: only one of the current company, still editable and
// belonging to an open period, may be deleted.
public sealed record DeletePayslipCommand(Guid Id);

public sealed class DeletePayslipCommandHandler : IHandler<DeletePayslipCommand, bool>
{
    private readonly IPayslipRepository _payslips;
    private readonly IPeriodRepository _periods;
    private readonly ICompanyScopeProvider _companyScope;

    public DeletePayslipCommandHandler(IPayslipRepository payslips,
        IPeriodRepository periods, ICompanyScopeProvider companyScope)
    {
        _payslips = payslips;
        _periods = periods;
        _companyScope = companyScope;
    }

    public async Task<bool> HandleAsync(DeletePayslipCommand command,
        CancellationToken cancellationToken = default)
    {
        var payslip = await _payslips.GetByIdAsync(command.Id, cancellationToken);
        if (payslip is null || payslip.CompanyId != _companyScope.CurrentCompanyId)
            throw new DomainException("The payslip does not exist.");

        payslip.EnsureEditable();

        PayslipSupport.EnsurePeriodOpen(await PayslipSupport.GetPeriodAsync(
            _periods, payslip.PeriodId, _companyScope.CurrentCompanyId, cancellationToken));

        // Reached only if none of the preceding checks threw, so a failed check leaves the payslip
        // stored.
        await _payslips.DeleteAsync(payslip.Id, cancellationToken);
        return true;
    }
}
