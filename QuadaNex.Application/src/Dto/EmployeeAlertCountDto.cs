namespace QuadaNex.Application.Dto;

/// <summary>Compteur par type d'alerte (chips « Par type » de la page de travail).</summary>
public sealed record EmployeeAlertCountDto(EmployeeAlertKind Kind, int Count);
