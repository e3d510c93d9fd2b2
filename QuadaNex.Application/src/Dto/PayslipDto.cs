/*
 * Gives callers a single record for a payslip, joined with its employee's number and name and its
 * period's label, built through FromEntity.
 */
namespace QuadaNex.Application.Dto;

using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;
using QuadaNex.Domain.ValueObjects;

public sealed record PayslipDto(
    Guid Id, string Number,
    Guid EmployeeId, string EmployeeNumber, string EmployeeName,
    Guid PeriodId, string PeriodLabel, int Fortnight,
    PayslipStatus Status, PayslipInputs Inputs, PayrollResult Result,
    Guid? LegalParametersId, ParameterStatus? LegalParametersStatus,
    DateTime? ValidatedAt, string Etag, Guid? ProfileId = null)
{
    /// <summary>
    /// Only Draft and Calculated count as editable, and every other status returns false.
    /// </summary>
    public bool IsEditable => Status is PayslipStatus.Draft
                            or PayslipStatus.Calculated;

    /// <summary>
    /// EmployeeId and PeriodId come from the employee and period passed in, so callers must pass
    /// the ones this payslip belongs to.
    /// </summary>
    public static PayslipDto FromEntity(Payslip p, Employee employee,
        Period period) =>
        new(p.Id, p.Number, employee.Id, employee.Number, employee.FullName,
            period.Id, period.Label, p.Fortnight, p.Status, p.Inputs, p.Result,
            p.LegalParametersId, p.LegalParametersStatus, p.ValidatedAt, p.Etag,
            p.ProfileId);
}
