/*
 * Closes an exercice of the current company: it loads the exercice by identifier, rejects it when
 * it is missing, belongs to another company or is already closed, and passes it to the shared
 * closability check before closing and saving it.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

/// <summary>Handles <see cref="CloseExerciceCommand"/>.</summary>
public sealed class CloseExerciceCommandHandler(
    IExerciceRepository repository,
    IPeriodRepository periods,
    IPayslipRepository payslips,
    ICompanyScopeProvider companyScope) : IHandler<CloseExerciceCommand, ExerciceChangeDto>
{
    public async Task<ExerciceChangeDto> HandleAsync(CloseExerciceCommand command,
        CancellationToken cancellationToken = default)
    {
        var exercice = await repository.GetByIdAsync(command.Id, cancellationToken)
            ?? throw new DomainException("The exercice does not exist.");

        // The exercice must belong to the open company, like everything else.
        if (exercice.CompanyId != companyScope.CurrentCompanyId)
            throw new DomainException("The exercice does not exist.");

        if (!exercice.IsOpen)
            throw new DomainException($"The exercice '{exercice.Label}' is already closed.");

        // Runs before Close and SaveAsync, so an exception from this check leaves the exercice
        // neither closed nor saved.
        await ExerciceSupport.EnsureClosableAsync(exercice, periods, payslips, cancellationToken);
        exercice.Close();

        await repository.SaveAsync(exercice, cancellationToken);
        // Reports the closed exercice in the second slot, with null and 0 in the others.
        return new ExerciceChangeDto(null, ExerciceDto.FromEntity(exercice), 0);
    }
}
