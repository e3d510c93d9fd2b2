/*
 * Loads the beneficiaries list of one exercice by the exercice's id and saves it back; the
 * getter's result type is not nullable.
 */
using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Ports;

public interface IExerciceBeneficiariesRepository
{
    /// <summary>La liste des bénéficiaires de l'exercice.</summary>
    Task<ExerciceBeneficiaries> GetByExerciceAsync(Guid exerciceId, CancellationToken cancellationToken = default);

    Task SaveAsync(ExerciceBeneficiaries beneficiaries, CancellationToken cancellationToken = default);
}
