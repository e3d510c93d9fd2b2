namespace QuadaNex.Application.Dto;

/// <summary>Agrégats RH du tableau de bord.</summary>
public sealed record StaffOverviewDto(
    int ActiveEmployees, decimal BaseSalaryMass, int WithoutSalary);
