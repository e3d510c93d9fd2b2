namespace QuadaNex.Application.Dto;

/// <summary>Résumé des alertes pour la page de travail.</summary>
public sealed record EmployeeAlertPageDto(IReadOnlyList<EmployeeAlertDto> Items, int Total, IReadOnlyList<EmployeeAlertCountDto> Counts, int All);
