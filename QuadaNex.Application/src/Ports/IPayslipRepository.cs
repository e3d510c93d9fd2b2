using QuadaNex.Application.Dto;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Application.Ports;

/// <summary>
/// Fortnight is null for the whole period. Otherwise it selects one fortnight.
/// </summary>
public interface IPayslipRepository
{
    /// <summary>
    /// Returns null when the id is unknown.
    /// </summary>
    Task<Payslip?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Les bulletins d'une période, toutes quinzaines confondues ou une seule.</summary>
    Task<IReadOnlyList<Payslip>> ListByPeriodAsync(Guid periodId, int? fortnight, CancellationToken cancellationToken = default);

    /// <summary>La même consultation, une page à la fois.</summary>
    Task<(IReadOnlyList<Payslip> Rows, int Total)> PageByPeriodAsync(Guid periodId, int? fortnight, PayslipStatus? status, string? text, int skip, int take, string? tag = null, CancellationToken cancellationToken = default);

    /// <summary>Le récapitulatif des bulletins d'une période.</summary>
    Task<PayslipPeriodSummaryDto> SummarizeByPeriodAsync(Guid periodId, int? fortnight,
        string? tag = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// A duplicate check, so each employee has at most one payslip per period and fortnight.
    /// </summary>
    Task<bool> ExistsAsync(Guid employeeId, Guid periodId, int fortnight, CancellationToken cancellationToken = default);
    /// <summary>
    /// Creates or updates a payslip.
    /// </summary>
    Task SaveAsync(Payslip payslip, CancellationToken cancellationToken = default);
    /// <summary>
    /// Deletes by id.
    /// </summary>
    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Combien de bulletins de la période sont encore modifiables.</summary>
    Task<int> CountEditableAsync(Guid periodId, CancellationToken cancellationToken = default);

    /// <summary>Les cumuls du salarié sur l'exercice, avant la quinzaine donnée.</summary>
    Task<YearToDate> GetYearToDateAsync(Guid employeeId, Guid exerciceId, int sequence, int fortnight, CancellationToken cancellationToken = default);

    /// <summary>Les cumuls d'avant quinzaine, pour tous les salariés d'un exercice à la fois.</summary>
    Task<IReadOnlyDictionary<Guid, YearToDate>> GetYearToDatesAsync(Guid exerciceId, int sequence,
        int fortnight, CancellationToken cancellationToken = default);

    /// <summary>Les totaux d'un salarié sur un exercice donné.</summary>
    Task<PayslipTotalsDto> GetExerciceTotalsAsync(Guid employeeId, Guid exerciceId, int sequence, int fortnight, CancellationToken cancellationToken = default);

    /// <summary>Les périodes de paie d'un salarié qui ont au moins un bulletin validé.</summary>
    Task<IReadOnlyList<Guid>> ListValidatedPeriodIdsAsync(Guid employeeId, CancellationToken cancellationToken = default);
}
