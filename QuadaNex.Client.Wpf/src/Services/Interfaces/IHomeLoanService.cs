using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;

namespace QuadaNex.Client.Wpf.Services.Interfaces;

/// <summary>Les emprunts immobiliers et leurs échéances.</summary>
public interface IHomeLoanService
{
    /// <summary>Les emprunts.</summary>
    /// <param name="employeeId">L'employé, ou null pour tous les emprunts.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les emprunts.</returns>
    Task<IReadOnlyList<HomeLoanDto>> GetHomeLoansAsync(
        Guid? employeeId = null, CancellationToken cancellationToken = default);

    /// <summary>L'échéancier d'un emprunt.</summary>
    /// <param name="id">L'identifiant de l'emprunt.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les échéances.</returns>
    Task<IReadOnlyList<HomeLoanInstalmentDto>> GetScheduleAsync(
        Guid id, CancellationToken cancellationToken = default);

    /// <summary>Crée ou modifie un emprunt.</summary>
    /// <param name="command">La commande.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>L'emprunt enregistré.</returns>
    Task<HomeLoanDto> SaveAsync(SaveHomeLoanCommand command, CancellationToken cancellationToken = default);

    /// <summary>Supprime un emprunt.</summary>
    /// <param name="id">L'identifiant de l'emprunt.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Une tâche asynchrone.</returns>
    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);
}
