/*
 * Picks the exercice a holiday-initialization command applies to, then passes it to
 * ExerciceSupport.AddStatutoryHolidaysAsync with the current company and returns that call's
 * integer result.
 */
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

public sealed class InitializeHolidaysCommandHandler : IHandler<InitializeHolidaysCommand, int>
{
    private readonly IExerciceRepository exercices;
    private readonly IPublicHolidayRepository holidays;
    private readonly ICompanyScopeProvider companyScope;

    public InitializeHolidaysCommandHandler(
        IExerciceRepository exercices,
        IPublicHolidayRepository holidays,
        ICompanyScopeProvider companyScope)
    {
        this.exercices = exercices;
        this.holidays = holidays;
        this.companyScope = companyScope;
    }

    public async Task<int> HandleAsync(InitializeHolidaysCommand command,
        CancellationToken cancellationToken = default)
    {
        // An explicit exercice id wins and must exist. Without one, the first open exercice in
        // list order is used. Either lookup failing raises DomainException before any holidays are
        // touched.
        var exercice = command.ExerciceId is { } id
            ? await exercices.GetByIdAsync(id, cancellationToken)
                ?? throw new DomainException("The exercice does not exist.")
            : (await exercices.ListAsync(cancellationToken)).FirstOrDefault(e => e.IsOpen)
                ?? throw new DomainException("There is no open exercice.");

        // The current company id from companyScope scopes the added holidays.
        return await ExerciceSupport.AddStatutoryHolidaysAsync(
            exercice, holidays, companyScope.CurrentCompanyId, cancellationToken);
    }
}
