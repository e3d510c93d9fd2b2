using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Client.Wpf.Services.Interfaces;

/// <summary>Les bulletins d'une période, leur saisie et leur cycle de vie.</summary>
public interface IPayslipService
{
    /// <summary>Une page des bulletins d'une période, le nombre retenu compris.</summary>
    /// <param name="periodId">L'identifiant de la période.</param>
    /// <param name="fortnight">La quinzaine, ou null pour toutes.</param>
    /// <param name="status">L'état recherché, ou null pour tous.</param>
    /// <param name="text">Le filtre libre sur le libellé ou le matricule, ou vide.</param>
    /// <param name="skip">Le nombre de lignes sautées.</param>
    /// <param name="take">Le nombre de lignes retenues.</param>
    /// <param name="tag">L'étiquette recherchée, ou null pour tous.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    Task<PayslipPageDto> GetPayslipsPageAsync(
        Guid periodId, int? fortnight, PayslipStatus? status, string? text, int skip, int take,
        string? tag = null, CancellationToken cancellationToken = default);

    /// <summary>Reprend les bulletins d'un autre logiciel de paie.</summary>
    /// <param name="rows">Les lignes à reprendre.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Ce qui a été fait, ligne par ligne.</returns>
    Task<ImportLegacyPayslipsResultDto> ImportLegacyAsync(
        IReadOnlyList<LegacyPayslipRow> rows, CancellationToken cancellationToken = default);

    /// <summary>Les bulletins d'une période, avec leur résumé.</summary>
    /// <param name="periodId">L'identifiant de la période.</param>
    /// <param name="fortnight">La quinzaine, ou null pour toutes.</param>
    /// <param name="tag">L'étiquette recherchée, ou null pour tous les salariés.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les bulletins.</returns>
    Task<IReadOnlyList<PayslipSummaryDto>> GetPayslipsAsync(
        Guid periodId, int? fortnight = null, string? tag = null, CancellationToken cancellationToken = default);

    /// <summary>Un bulletin, avec ses lignes.</summary>
    /// <param name="id">L'identifiant du bulletin.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le bulletin.</returns>
    Task<PayslipDto> GetPayslipAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Les bulletins, avec leurs lignes, d'un ensemble de mois.</summary>
    /// <param name="periodIds">Les mois.</param>
    /// <param name="fortnight">La quinzaine, ou null pour toutes.</param>
    /// <param name="tag">L'étiquette recherchée, ou null pour tous les salariés.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les bulletins.</returns>
    Task<IReadOnlyList<PayslipDto>> GetPayslipDetailsAsync(
        IReadOnlyList<Guid> periodIds, int? fortnight = null, string? tag = null,
        CancellationToken cancellationToken = default);

    /// <summary>Le relevé d'un bulletin, prêt à l'impression.</summary>
    /// <param name="payslipId">L'identifiant du bulletin.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le relevé.</returns>
    Task<PayslipStatementDto> GetStatementAsync(
        Guid payslipId, CancellationToken cancellationToken = default);

    /// <summary>Crée les bulletins d'une période.</summary>
    /// <param name="periodId">L'identifiant de la période.</param>
    /// <param name="employeeIds">Les employés retenus, ou null pour tous.</param>
    /// <param name="fortnight">La quinzaine à créer : 0 pour un bulletin mensuel.</param>
    /// <param name="copyPrevious">Vrai pour amorcer depuis la période précédente.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le résultat de la création.</returns>
    Task<CreatePayslipsResultDto> CreateAsync(
        Guid periodId, IReadOnlyList<Guid>? employeeIds = null, int fortnight = 0,
        bool copyPrevious = false, CancellationToken cancellationToken = default);

    /// <summary>Reprend des variables de paie pour un mois.</summary>
    /// <param name="periodId">L'identifiant de la période.</param>
    /// <param name="rows">Les variables.</param>
    /// <param name="fortnight">La quinzaine, ou 0.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Ce qui a été enregistré, ligne par ligne.</returns>
    Task<ImportPayslipVariablesResultDto> ImportVariablesAsync(
        Guid periodId, IReadOnlyList<PayslipVariableRow> rows, int fortnight = 0,
        CancellationToken cancellationToken = default);

    /// <summary>Le journal comptable d'une période.</summary>
    /// <param name="periodId">L'identifiant de la période.</param>
    /// <param name="tag">L'étiquette recherchée, ou null pour tous les salariés.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le journal.</returns>
    Task<AccountingJournalDto> GetAccountingJournalAsync(
        Guid periodId, string? tag = null, CancellationToken cancellationToken = default);

    /// <summary>Les indicateurs de la paie.</summary>
    /// <param name="exerciceId">L'exercice, ou null.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les indicateurs.</returns>
    Task<PayrollDashboardDto> GetPayrollDashboardAsync(
        Guid? exerciceId = null, CancellationToken cancellationToken = default);

    /// <summary>Enregistre les entrées d'un bulletin.</summary>
    /// <param name="id">L'identifiant du bulletin.</param>
    /// <param name="inputs">Les entrées.</param>
    /// <param name="etag">Le marqueur de concurrence lu à l'ouverture.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le bulletin.</returns>
    Task<PayslipDto> SaveAsync(
        Guid id, PayslipInputs inputs, string etag, CancellationToken cancellationToken = default);

    /// <summary>Recalcule un bulletin à partir de ses entrées.</summary>
    /// <param name="id">L'identifiant du bulletin.</param>
    /// <param name="etag">Le marqueur de concurrence lu à l'ouverture.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le bulletin recalculé.</returns>
    Task<PayslipDto> CalculateAsync(
        Guid id, string etag, CancellationToken cancellationToken = default);

    /// <summary>Recalcule en une fois des bulletins d'une période.</summary>
    /// <param name="periodId">L'identifiant de la période.</param>
    /// <param name="payslipIds">Les bulletins retenus, ou null pour toute la période.</param>
    /// <param name="fortnight">La quinzaine, ou null pour toutes.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le résultat du calcul.</returns>
    Task<CalculatePayslipsResultDto> CalculateManyAsync(
        Guid periodId, IReadOnlyList<Guid>? payslipIds = null, int? fortnight = null,
        CancellationToken cancellationToken = default);

    /// <summary>Fait avancer un bulletin dans son cycle de vie.</summary>
    /// <param name="id">L'identifiant du bulletin.</param>
    /// <param name="action">L'action.</param>
    /// <param name="etag">Le marqueur de concurrence lu à l'ouverture.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le bulletin, tel que modifié.</returns>
    Task<PayslipDto> ChangeStatusAsync(
        Guid id, PayslipAction action, string etag, CancellationToken cancellationToken = default);

    /// <summary>Supprime un bulletin.</summary>
    /// <param name="id">L'identifiant du bulletin.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Une tâche asynchrone.</returns>
    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);
}
