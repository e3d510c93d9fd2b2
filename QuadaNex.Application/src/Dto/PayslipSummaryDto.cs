/*
 * Turns a payslip and its employee into one flat summary record. The pay amounts come from the
 * payslip's calculation result and stay null when it has none.
 */
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Dto;

public sealed record PayslipSummaryDto(
    Guid Id,
    string Number,
    Guid EmployeeId,
    string EmployeeNumber,
    string EmployeeName,
    Guid PeriodId,
    int Fortnight,
    PayslipStatus Status,
    decimal? GrossSalary,
    decimal? IncomeTax,
    decimal? NetSalary,
    decimal? EmployerContributions,
    string Etag)
{
    /// <summary>
    /// Identity fields come from the employee argument, not from the payslip. Each amount becomes
    /// null when p.Result is null, so an uncalculated payslip still gets a summary.
    /// </summary>
    public static PayslipSummaryDto FromEntity(Payslip p, Employee employee) => new(
        p.Id,
        p.Number,
        employee.Id,
        employee.Number,
        employee.FullName,
        p.PeriodId,
        p.Fortnight,
        p.Status,
        p.Result?.GrossSalary,
        p.Result?.IncomeTax,
        p.Result?.NetSalary,
        p.Result?.EmployerContributions,
        p.Etag);

    /// <summary>
    /// Any fortnight value other than 1 or 2, such as 0, gives an empty label.
    /// </summary>
    public string FortnightLabel => Fortnight switch
    {
        1 => "1re quinzaine",
        2 => "2e quinzaine",
        _ => string.Empty
    };
}
