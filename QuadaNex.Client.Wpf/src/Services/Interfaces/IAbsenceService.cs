using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;

namespace QuadaNex.Client.Wpf.Services.Interfaces;

/// <summary>Les absences et les congés.</summary>
public interface IAbsenceService
{
    /// <summary>Les absences.</summary>
    /// <param name="employeeId">L'employé, ou null pour toutes les absences.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>La liste.</returns>
    Task<IReadOnlyList<AbsenceDto>> GetAbsencesAsync(
        Guid? employeeId = null, CancellationToken cancellationToken = default);

    /// <summary>Crée ou modifie une absence.</summary>
    /// <param name="command">La commande.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>L'absence enregistrée.</returns>
    Task<AbsenceDto> SaveAsync(SaveAbsenceCommand command, CancellationToken cancellationToken = default);

    /// <summary>Supprime une absence.</summary>
    /// <param name="id">L'identifiant.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Une tâche asynchrone.</returns>
    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Les soldes de congés d'un exercice.</summary>
    /// <param name="exerciceId">L'identifiant de l'exercice.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les soldes.</returns>
    Task<IReadOnlyList<LeaveBalanceDto>> GetLeaveBalancesAsync(
        Guid exerciceId, CancellationToken cancellationToken = default);
}
