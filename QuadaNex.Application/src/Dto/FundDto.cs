using System;

namespace QuadaNex.Application.Dto;

using QuadaNex.Domain.Entities;

/// <summary>Read-side view of a Fund (rétenue ou cotisation patronale).</summary>
public sealed record FundDto(
    Guid Id,
    string Code,
    string Label,
    decimal EmployeeRate,
    decimal EmployeeAmount,
    decimal EmployerRate,
    decimal EmployerAmount,
    bool DeductibleFromTax,
    decimal DeductibleCapPercent,
    bool DeductedFromNet,
    bool IsRetirement,
    string EmployeeAccount,
    string EmployerAccount,
    string ExpenseAccount,
    bool IsActive)
{
    /// <summary>Static factory — converts a domain Fund into its read-model projection.</summary>
    public static FundDto FromEntity(Fund f) => new(
        f.Id, f.Code, f.Label,
        f.EmployeeRate, f.EmployeeAmount, f.EmployerRate, f.EmployerAmount,
        f.DeductibleFromTax, f.DeductibleCapPercent, f.DeductedFromNet, f.IsRetirement,
        f.EmployeeAccount, f.EmployerAccount, f.ExpenseAccount, f.IsActive);
}
