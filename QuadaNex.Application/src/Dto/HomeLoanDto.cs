using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Dto;

/// <summary>A home loan and the payment of its first instalment.</summary>
/// <param name="Type">The loan type.</param>
/// <param name="Payment">The payment of the first instalment.</param>
public sealed record HomeLoanDto(
    Guid Id,
    Guid EmployeeId,
    string EmployeeName,
    HomeLoanType Type,
    decimal Principal,
    decimal AnnualRate,
    int Months,
    DateTime FirstDueDate,
    string Lender,
    string Note,
    decimal Payment)
{
    /// <summary>
    /// Payment is the first row of the full schedule, so the schedule is built on every call. An
    /// empty schedule throws here, so a loan always needs at least one instalment.
    /// </summary>
    public static HomeLoanDto FromEntity(HomeLoan l, string employeeName) => new(
        l.Id, l.EmployeeId, employeeName, l.Type, l.Principal, l.AnnualRate, l.Months,
        l.FirstDueDate, l.Lender, l.Note, l.Schedule()[0].Payment);
}
