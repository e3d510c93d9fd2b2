using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;

namespace QuadaNex.Client.Wpf.Services.Interfaces;

/// <summary>Les employés, leur dossier, et la simulation de salaire.</summary>
public interface IEmployeeService
{
    /// <summary>La vue d'ensemble du personnel.</summary>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>La vue d'ensemble.</returns>
    Task<StaffOverviewDto> GetOverviewAsync(
        CancellationToken cancellationToken = default);

    /// <summary>Les employés, filtrés sur leur libellé ou leur matricule.</summary>
    /// <param name="text">Le filtre libre, ou vide pour tout.</param>
    /// <param name="activeOnly">Vrai pour ne retenir que les employés en activité.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les employés retenus.</returns>
    Task<IReadOnlyList<EmployeeSummaryDto>> GetEmployeesAsync(
        string? text = null, bool activeOnly = false, CancellationToken cancellationToken = default);

    /// <summary>Une page d'employés, le nombre retenu compris, pour la grille paginée.</summary>
    /// <param name="text">Le filtre libre, ou vide pour tout.</param>
    /// <param name="activeOnly">Vrai pour ne retenir que les employés en activité.</param>
    /// <param name="skip">Le nombre de lignes sautées.</param>
    /// <param name="take">Le nombre de lignes retenues.</param>
    /// <param name="tag">L'étiquette recherchée, ou null pour tous.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>La page et le nombre total d'employés retenus.</returns>
    Task<PagedResult<EmployeeSummaryDto>> GetEmployeesPageAsync(
        string? text, bool activeOnly, int skip, int take, string? tag = null,
        CancellationToken cancellationToken = default);

    /// <summary>Les étiquettes saisies sur les employés.</summary>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les étiquettes distinctes.</returns>
    Task<IReadOnlyList<string>> GetTagsAsync(
        CancellationToken cancellationToken = default);

    /// <summary>Une page d'alertes, le nombre retenu compris, pour la grille paginée.</summary>
    /// <param name="kind">Le type d'alerte, ou null pour tous.</param>
    /// <param name="text">Le filtre libre sur le libellé ou le matricule, ou vide.</param>
    /// <param name="skip">Le nombre de lignes sautées.</param>
    /// <param name="take">Le nombre de lignes retenues.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    Task<EmployeeAlertPageDto> GetAlertsPageAsync(
        EmployeeAlertKind? kind, string? text, int skip, int take, CancellationToken cancellationToken = default);

    /// <summary>Les alertes du personnel.</summary>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les alertes.</returns>
    Task<IReadOnlyList<EmployeeAlertDto>> GetAlertsAsync(
        CancellationToken cancellationToken = default);

    /// <summary>Le dossier d'un employé.</summary>
    /// <param name="id">L'identifiant de l'employé.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le dossier.</returns>
    Task<EmployeeDto> GetEmployeeAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Enregistre en lot des employés repris d'un autre logiciel de paie.</summary>
    /// <param name="rows">Les lignes à reprendre.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Ce qui a été fait de chaque ligne.</returns>
    Task<ImportEmployeesResultDto> ImportAsync(
        IReadOnlyList<EmployeeImportRow> rows, CancellationToken cancellationToken = default);

    /// <summary>Reprend les soldes de congés d'ouverture d'un autre logiciel de paie.</summary>
    /// <param name="rows">Les lignes saisies, repérées par leur matricule.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Ce qui a été fait de chaque ligne.</returns>
    Task<ImportLegacyLeaveOpeningsResultDto> ImportLeaveOpeningsAsync(
        IReadOnlyList<LegacyLeaveOpeningRow> rows, CancellationToken cancellationToken = default);

    /// <summary>Crée ou modifie un employé.</summary>
    /// <param name="command">La commande.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>L'employé enregistré.</returns>
    Task<EmployeeDto> SaveAsync(SaveEmployeeCommand command, CancellationToken cancellationToken = default);

    /// <summary>Clôt la carrière d'un employé.</summary>
    /// <param name="id">L'identifiant de l'employé.</param>
    /// <param name="date">La date de sortie.</param>
    /// <param name="reason">Le motif.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>L'employé clos.</returns>
    Task<EmployeeDto> TerminateAsync(
        Guid id, DateTime date, string reason, CancellationToken cancellationToken = default);

    /// <summary>Met à jour les arrêts de travail des employés.</summary>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le nombre d'employés dont l'arrêt a été mis à jour.</returns>
    Task<int> RefreshWorkStoppagesAsync(CancellationToken cancellationToken = default);

    /// <summary>Supprime un employé.</summary>
    /// <param name="id">L'identifiant de l'employé.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Une tâche asynchrone.</returns>
    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Simule le salaire d'un employé, sans persister.</summary>
    /// <param name="query">La requête de simulation.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>La décomposition.</returns>
    Task<SalarySimulationDto> SimulateSalaryAsync(
        SimulateSalaryQuery query, CancellationToken cancellationToken = default);
}
