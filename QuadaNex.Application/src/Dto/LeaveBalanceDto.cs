namespace QuadaNex.Application.Dto;

/// <summary>
/// Solde congés d'un collaborateur.
/// </summary>
public sealed record LeaveBalanceDto(
    Guid EmployeeId,
    string Number,
    string Name,
    decimal CarriedOver,
    decimal Acquired,
    decimal Taken,
    decimal Balance);
