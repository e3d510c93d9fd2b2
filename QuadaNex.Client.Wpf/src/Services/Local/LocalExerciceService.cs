/*
 * Routes exercice creation, closing, reopening, period listing and period status changes to the
 * application handlers through the inherited HandleAsync. Create, close and reopen forward the
 * caller's command unchanged, and each returns an ExerciceChangeDto. The period methods build
 * their requests from an id and a PeriodAction.
 */
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Wpf.Services.Local;

/// <summary>Gestion des Exercices locaux via les handlers CQRS.</summary>
internal sealed class LocalExerciceService(IHandlerInvoker invoker)
    : LocalServiceBase(invoker), IExerciceService
{
    public Task<IReadOnlyList<ExerciceDto>> GetExercicesAsync(
        CancellationToken cancellationToken = default)
        => HandleAsync<GetExercicesQuery, IReadOnlyList<ExerciceDto>>(new GetExercicesQuery(), cancellationToken);

    public Task<ExerciceChangeDto> CreateAsync(
        CreateExerciceCommand command, CancellationToken cancellationToken = default)
        => HandleAsync<CreateExerciceCommand, ExerciceChangeDto>(command, cancellationToken);

    public Task<ExerciceChangeDto> CloseAsync(
        CloseExerciceCommand command, CancellationToken cancellationToken = default)
        => HandleAsync<CloseExerciceCommand, ExerciceChangeDto>(command, cancellationToken);

    public Task<ExerciceChangeDto> ReopenAsync(
        ReopenExerciceCommand command, CancellationToken cancellationToken = default)
        => HandleAsync<ReopenExerciceCommand, ExerciceChangeDto>(command, cancellationToken);

    /// <summary>
    /// A null exerciceId, the default, goes into GetPeriodsQuery as null; which periods that
    /// selects is up to the handler.
    /// </summary>
    public Task<IReadOnlyList<PeriodDto>> GetPeriodsAsync(
        Guid? exerciceId = null, CancellationToken cancellationToken = default)
        => HandleAsync<GetPeriodsQuery, IReadOnlyList<PeriodDto>>(
            new GetPeriodsQuery(exerciceId), cancellationToken);

    /// <summary>
    /// The PeriodAction is forwarded unchecked, so any numeric enum value the caller casts also
    /// reaches ChangePeriodStatusCommand.
    /// </summary>
    public Task<PeriodDto> ChangePeriodStatusAsync(
        Guid periodId, PeriodAction action, CancellationToken cancellationToken = default)
        => HandleAsync<ChangePeriodStatusCommand, PeriodDto>(
            new ChangePeriodStatusCommand(periodId, action), cancellationToken);
}
