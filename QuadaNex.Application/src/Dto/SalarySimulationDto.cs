using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Application.Dto;

/// <summary>Simulation de salaire — ni auth, ni persistance.</summary>
public sealed record SalarySimulationDto(
    decimal BaseSalary, PayrollResult Result,
    string LegalParametersLabel, ParameterStatus LegalParametersStatus,
    bool IsHourly = false)
{
    /// <summary>Charges employeur = brut + contributions employeur.</summary>
    public decimal EmployerCost => Result.GrossSalary + Result.EmployerContributions;
}
