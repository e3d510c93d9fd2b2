using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Declarations.Damancom;

/// <summary>
/// An employee included in a DAMANCOM transfer, together with its contribution bases.
/// </summary>
/// <param name="Employee">Employee.</param>
/// <param name="PaidDays">Days paid in the declared month.</param>
/// <param name="RealSalary">Salary before the threshold adjustments.</param>
/// <param name="CeilingedSalary">Salary used as the contribution base, after the ceiling.</param>
public sealed record DamancomEmployee(Employee Employee, decimal PaidDays, decimal RealSalary, decimal CeilingedSalary);
