/*
 * Opens a fiscal exercice for the current company scope. The new range is first checked against
 * every stored exercice. If one is still open, the handler fails unless the command asks to close
 * it and the new exercice starts strictly after its end date. The open exercice is checked, closed
 * and saved before the new one is saved; the new one's periods and statutory holidays follow. The
 * result holds both exercices and the number of periods created.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Handles the opening of a new fiscal exercice: validates its date range against the
/// existing ones, optionally closes the current one when the new one starts after
/// it, then derives and saves one accounting period per month of the range.
/// </summary>
public sealed class CreateExerciceCommandHandler(
    IExerciceRepository repository,
    IPeriodRepository periods,
    IPayslipRepository payslips,
    IPublicHolidayRepository holidays,
    ICompanyScopeProvider companyScope)
    : IHandler<CreateExerciceCommand, ExerciceChangeDto>
{
    private readonly IExerciceRepository _repository = repository;
    private readonly IPeriodRepository _periods = periods;
    private readonly IPayslipRepository _payslips = payslips;
    private readonly IPublicHolidayRepository _holidays = holidays;
    private readonly ICompanyScopeProvider _companyScope = companyScope;

    /// <inheritdoc />
    public async Task<ExerciceChangeDto> HandleAsync(CreateExerciceCommand command, CancellationToken cancellationToken = default)
    {
        var exercice = new Exercice(_companyScope.CurrentCompanyId, command.Label, command.StartDate, command.EndDate);
        var existing = await _repository.ListAsync(cancellationToken);
        // The overlap check runs before the open-exercice rules, so an overlapping range fails
        // even when CloseCurrent is set.
        ExerciceSupport.EnsureNoOverlap(existing, exercice);

        // Only the first open exercice found is considered and closed.
        var current = existing.FirstOrDefault(e => e.IsOpen);
        if (current is not null)
        {
            if (!command.CloseCurrent)
            {
                throw new DomainException(
                    $"The exercice '{current.Label}' is still open: close it before opening a new one.");
            }

            // Because the test is >=, a new start equal to the current end date is rejected as
            // well.
            if (current.EndDate >= exercice.StartDate)
            {
                throw new DomainException(
                    $"The new exercice must start after the end of '{current.Label}'.");
            }

            // This check runs before Close, so when it throws, the current exercice stays open and
            // unsaved.
            await ExerciceSupport.EnsureClosableAsync(current, _periods, _payslips, cancellationToken);
            current.Close();
            await _repository.SaveAsync(current, cancellationToken);
        }

        await _repository.SaveAsync(exercice, cancellationToken);

        // The same periods list is saved and then counted in the result, so the count matches what
        // was passed to SaveRangeAsync.
        var created = ExerciceSupport.BuildPeriods(exercice);
        await _periods.SaveRangeAsync(created, cancellationToken);
        await ExerciceSupport.AddStatutoryHolidaysAsync(exercice, _holidays, exercice.CompanyId, cancellationToken);
        return new ExerciceChangeDto(
            ExerciceDto.FromEntity(exercice),
            current is null ? null : ExerciceDto.FromEntity(current),
            created.Count);
    }
}
