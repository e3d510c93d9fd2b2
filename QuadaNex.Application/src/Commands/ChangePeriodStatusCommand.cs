using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

/// <summary>Clôture ou rouvre une période de paie.</summary>
public sealed record ChangePeriodStatusCommand(Guid Id, PeriodAction Action);

/// <summary>Handler de <see cref="ChangePeriodStatusCommand"/>.</summary>
public sealed class ChangePeriodStatusCommandHandler(
    IPeriodRepository periods, IExerciceRepository exercices, IPayslipRepository payslips, ICompanyScopeProvider companyScope) : IHandler<ChangePeriodStatusCommand, PeriodDto>
{
    public async Task<PeriodDto> HandleAsync(ChangePeriodStatusCommand command, CancellationToken cancellationToken = default)
    {
        var period = await periods.GetByIdAsync(command.Id, cancellationToken);
        if (period is null || period.CompanyId != companyScope.CurrentCompanyId)
            throw new DomainException("The period does not exist.");
        if (command.Action == PeriodAction.Close)
        {
            // Un bulletin non validé serait figé à son calcul (plus de recalcul possible après clôture) :
            // la clôture est refusée tant qu'il reste des bulletins en cours.
            var editable = await payslips.CountEditableAsync(period.Id, cancellationToken);
            // Closing is refused while any payslip is editable, since none could be recalculated
            // afterwards; the count is reported in the message.
            if (editable > 0)
                throw new DomainException($"{editable} payslip(s) of {period.Label} are not validated yet: validate or delete them before closing the period.");
            period.Close();
        }
        else
        {
            // Reopening requires the period's exercice to exist and be open; a missing exercice is
            // treated as closed.
            var exercice = await exercices.GetByIdAsync(period.ExerciceId, cancellationToken);
            if (exercice is null || !exercice.IsOpen)
                throw new DomainException("The exercice is closed: its periods cannot be reopened.");
            period.Reopen();
        }
        // Only the period is saved; payslips are untouched by closing or reopening.
        await periods.SaveAsync(period, cancellationToken);
        return PeriodDto.FromEntity(period);
    }
}
