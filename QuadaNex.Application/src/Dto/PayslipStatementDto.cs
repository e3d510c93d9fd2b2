namespace QuadaNex.Application.Dto;

/// <summary>
/// The statement of a payslip: the year-to-date money and the leave balance. Either part is null when
/// there is nothing to report.
/// </summary>
public sealed record PayslipStatementDto(Guid PayslipId, PayslipTotalsDto? Exercice, PayslipLeaveDto? Leave);
