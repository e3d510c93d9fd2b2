namespace QuadaNex.Application.Dto;

/// <summary>Alerte employé — table de vigie du dossier (colonne Alertes).</summary>
public sealed record EmployeeAlertDto(EmployeeAlertKind Kind, AlertLevel Level, Guid? EmployeeId, string Subject, string Message, DateTime? Date = null);
