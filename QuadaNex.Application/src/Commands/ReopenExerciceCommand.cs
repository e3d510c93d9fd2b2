/*
 * Reopens a closed exercice for one company and reopens its closed months. It first loads the
 * target and rejects it if it is missing, belongs to another company or is already open. The first
 * open exercice in the repository listing is checked as closable, closed and saved. Only then is
 * the target reopened and saved, and its closed periods are reopened and saved in one batch.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Reopens an exercice to correct it, together with its closed months. Another
/// exercice cannot be open at the same time, so the one currently open is closed
/// first — which applies the rule that its months must all be closed.
/// </summary>
public sealed record ReopenExerciceCommand(Guid Id);

/// <summary>Handles <see cref="ReopenExerciceCommand"/>.</summary>
public sealed class ReopenExerciceCommandHandler : IHandler<ReopenExerciceCommand, ExerciceChangeDto>
{
    private readonly IExerciceRepository _repository;
    private readonly IPeriodRepository _periods;
    private readonly IPayslipRepository _payslips;
    private readonly ICompanyScopeProvider _companyScope;

    /// <summary>Wires the handler over its ports.</summary>
    public ReopenExerciceCommandHandler(
        IExerciceRepository repository,
        IPeriodRepository periods,
        IPayslipRepository payslips,
        ICompanyScopeProvider companyScope)
    {
        _repository = repository;
        _periods = periods;
        _payslips = payslips;
        _companyScope = companyScope;
    }

    /// <inheritdoc />
    public async Task<ExerciceChangeDto> HandleAsync(
        ReopenExerciceCommand command,
        CancellationToken cancellationToken = default)
    {
        Exercice? exercice = await _repository.GetByIdAsync(command.Id, cancellationToken);
        // An exercice of another company gets the same message as a missing one, so it cannot be
        // told apart from an absent id.
        if (exercice is null || exercice.CompanyId != _companyScope.CurrentCompanyId)
        {
            throw new DomainException("The exercice does not exist.");
        }
        if (exercice.IsOpen)
        {
            throw new DomainException($"The exercice '{exercice.Label}' is already open.");
        }

        Exercice? closed = null;
        IReadOnlyList<Exercice> all = await _repository.ListAsync(cancellationToken);
        // The target cannot be this exercice, because it was shown closed above; only the first
        // open one found is closed.
        Exercice? current = all.FirstOrDefault(e => e.IsOpen);
        if (current is not null)
        {
            // The check runs before Close, so if it throws, the handler stops before anything is
            // saved.
            await ExerciceSupport.EnsureClosableAsync(
                current, _periods, _payslips, cancellationToken);
            current.Close();
            await _repository.SaveAsync(current, cancellationToken);
            closed = current;
        }

        // The target is reopened only after the previous exercice has been saved as closed.
        exercice.Reopen();
        await _repository.SaveAsync(exercice, cancellationToken);

        // Months that are already open are left untouched; only the closed ones are reopened.
        List<Period> closedMonths = (await _periods.ListByExerciceAsync(exercice.Id, cancellationToken))
            .Where(p => !p.IsOpen)
            .ToList();
        foreach (Period period in closedMonths)
        {
            period.Reopen();
        }
        if (closedMonths.Count > 0)
        {
            await _periods.SaveRangeAsync(closedMonths, cancellationToken);
        }

        // The second value is null when no other exercice had to be closed; the third is always 0
        // here.
        return new ExerciceChangeDto(
            ExerciceDto.FromEntity(exercice), closed is null ? null : ExerciceDto.FromEntity(closed), 0);
    }
}
