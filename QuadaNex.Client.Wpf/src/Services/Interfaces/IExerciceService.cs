using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Wpf.Services.Interfaces;

/// <summary>Les exercices annuels et leurs mois, ouverts ou clôturés.</summary>
public interface IExerciceService
{
    /// <summary>Les exercices.</summary>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les exercices.</returns>
    Task<IReadOnlyList<ExerciceDto>> GetExercicesAsync(CancellationToken cancellationToken = default);

    /// <summary>Ouvre un exercice.</summary>
    /// <param name="command">La commande.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>L'exercice, tel que modifié.</returns>
    Task<ExerciceChangeDto> CreateAsync(CreateExerciceCommand command, CancellationToken cancellationToken = default);

    /// <summary>Clôture un exercice.</summary>
    /// <param name="command">La commande.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>L'exercice, tel que modifié.</returns>
    Task<ExerciceChangeDto> CloseAsync(CloseExerciceCommand command, CancellationToken cancellationToken = default);

    /// <summary>Rouvre un exercice clôturé.</summary>
    /// <param name="command">La commande.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>L'exercice, tel que modifié.</returns>
    Task<ExerciceChangeDto> ReopenAsync(ReopenExerciceCommand command, CancellationToken cancellationToken = default);

    /// <summary>Les mois d'un exercice, ou tous les mois.</summary>
    /// <param name="exerciceId">L'exercice, ou null pour tous les mois.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les mois.</returns>
    Task<IReadOnlyList<PeriodDto>> GetPeriodsAsync(
        Guid? exerciceId = null, CancellationToken cancellationToken = default);

    /// <summary>Clôture un mois, ou le rouvre.</summary>
    /// <param name="periodId">Le mois.</param>
    /// <param name="action">Clôturer ou rouvrir.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le mois, tel que modifié.</returns>
    Task<PeriodDto> ChangePeriodStatusAsync(
        Guid periodId, PeriodAction action, CancellationToken cancellationToken = default);
}
