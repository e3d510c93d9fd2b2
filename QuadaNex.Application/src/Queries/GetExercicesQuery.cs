using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Queries;

/// <summary>
/// Lists every payroll exercice.
/// </summary>
public sealed record GetExercicesQuery : IQuery<IReadOnlyList<ExerciceDto>>;

/// <summary>
/// Lists every exercice in the repository's order, exactly as persisted.
/// </summary>
public sealed class GetExercicesQueryHandler(IExerciceRepository repository)
    : IHandler<GetExercicesQuery, IReadOnlyList<ExerciceDto>>
{
    public async Task<IReadOnlyList<ExerciceDto>> HandleAsync(
        GetExercicesQuery query, CancellationToken cancellationToken = default)
    {
        // No ordering or company filter is applied here; order and scope are whatever the
        // repository returns.
        var exercices = await repository.ListAsync(cancellationToken);
        return [.. exercices.Select(ExerciceDto.FromEntity)];
    }
}
