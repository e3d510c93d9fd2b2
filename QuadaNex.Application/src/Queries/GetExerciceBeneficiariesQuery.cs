using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Application.Queries;

/// <summary>
/// The savings plans and stock-option grants recorded for an exercice.
/// </summary>
public sealed record GetExerciceBeneficiariesQuery(Guid ExerciceId);

/// <summary>
/// An exercice of another company reads as missing; an exercice with nothing
/// recorded yet yields empty lists.
/// </summary>
public sealed class GetExerciceBeneficiariesQueryHandler(
    IExerciceRepository exercices,
    IExerciceBeneficiariesRepository beneficiaries,
    ICompanyScopeProvider companyScope)
    : IHandler<GetExerciceBeneficiariesQuery, ExerciceBeneficiariesDto>
{
    public async Task<ExerciceBeneficiariesDto> HandleAsync(
        GetExerciceBeneficiariesQuery query, CancellationToken cancellationToken = default)
    {
        var exercice = await exercices.GetByIdAsync(query.ExerciceId, cancellationToken);
        // Another company's exercice throws the same message as a missing one, so its existence is
        // not revealed outside the current company scope.
        if (exercice is null || exercice.CompanyId != companyScope.CurrentCompanyId)
            throw new DomainException("The exercice does not exist.");

        // A null record means nothing is recorded yet; both lists then come back empty rather than
        // null.
        var recorded = await beneficiaries.GetByExerciceAsync(exercice.Id, cancellationToken);
        return new ExerciceBeneficiariesDto(
            exercice.Id,
            recorded?.Plans ?? Array.Empty<SavingsPlan>(),
            recorded?.StockOptions ?? Array.Empty<StockOptionGrant>());
    }
}
