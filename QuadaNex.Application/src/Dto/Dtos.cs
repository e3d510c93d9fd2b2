using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Application.Dto;

/// <summary>An absence, with the employee name resolved for the display.</summary>
public sealed record AbsenceDto(
    Guid Id,
    Guid EmployeeId,
    string EmployeeName,
    AbsenceType Type,
    DateTime StartDate,
    DateTime EndDate,
    HalfDay HalfDay,
    string Note,
    bool IsPaid)
{
    /// <summary>
    /// The name is taken as given, so the caller resolves it; every other field is copied from the
    /// entity.
    /// </summary>
    public static AbsenceDto FromEntity(Absence a, string employeeName) => new(
        a.Id, a.EmployeeId, employeeName, a.Type, a.StartDate, a.EndDate, a.HalfDay, a.Note, a.IsPaid);
}

/// <summary>An accounting account: key → account code.</summary>
public sealed record AccountingAccountDto(AccountKey Key, string Account);
