using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Dto;

/// <summary>Avance / emprunt.</summary>
public sealed record LoanDto(
    Guid Id,
    Guid EmployeeId,
    string EmployeeName,
    LoanType Type,
    DateTime Date,
    decimal Amount,
    int Months,
    decimal Monthly,
    DateTime StartDate,
    bool IsAutomatic,
    string Note,
    decimal Repaid,
    decimal Remaining)
{
    /// <summary>Mappe l'entité vers le DTO (reste dû calculé).</summary>
    public static LoanDto FromEntity(Loan l, string employeeName, decimal repaid) => new(
        l.Id, l.EmployeeId, employeeName, l.Type, l.Date, l.Amount, l.Months, l.Monthly,
        l.StartDate, l.IsAutomatic, l.Note, repaid, l.Remaining(repaid));
}
