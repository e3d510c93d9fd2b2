using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Queries;

/// <summary>Lists the periods of an exercice, or those of the open exercice.</summary>
public sealed record GetPeriodsQuery(Guid? ExerciceId = null) : IQuery<IReadOnlyList<PeriodDto>>;

/// <summary>Handles <see cref="GetPeriodsQuery"/>.</summary>
public sealed class GetPeriodsQueryHandler : IHandler<GetPeriodsQuery, IReadOnlyList<PeriodDto>>
{
    private readonly IPeriodRepository _periods;
    private readonly IExerciceRepository _exercices;

    public GetPeriodsQueryHandler(IPeriodRepository periods, IExerciceRepository exercices)
    {
        _periods = periods;
        _exercices = exercices;
    }

    public async Task<IReadOnlyList<PeriodDto>> HandleAsync(GetPeriodsQuery query, CancellationToken cancellationToken = default)
    {
        var exerciceId = query.ExerciceId;
        if (exerciceId is null)
        {
            // No exercice asked for: the open one, or failing that the most recent.
            var exercices = await _exercices.ListAsync(cancellationToken);
            // An open exercice wins even over a newer closed one; the most recent start date is
            // used only when none is open.
            var current = exercices.FirstOrDefault(e => e.IsOpen)
                          ?? exercices.OrderByDescending(e => e.StartDate).FirstOrDefault();
            exerciceId = current?.Id;
        }

        // With no exercice stored at all the result is an empty list, not an error.
        if (exerciceId is null) return [];

        var periods = await _periods.ListByExerciceAsync(exerciceId.Value, cancellationToken);
        // Periods are ordered by sequence, so the list follows the exercice's order whatever order
        // the repository returns.
        return periods.OrderBy(p => p.Sequence).Select(PeriodDto.FromEntity).ToList();
    }
}
