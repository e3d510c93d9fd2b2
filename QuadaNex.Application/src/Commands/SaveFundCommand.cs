namespace QuadaNex.Application.Commands;

/// <summary>Creates or updates a pension fund / social protection body: its rates, accounts and tax rules.</summary>
public sealed record SaveFundCommand(
    Guid? Id,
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
    string? EmployeeAccount,
    string? EmployerAccount,
    string? ExpenseAccount,
    bool IsActive);
