namespace QuadaNex.Application.Dto;

/// <summary>
/// Leave balance of a payroll period, in days. <see cref="CarriedOver"/> is the balance carried into the
/// period; <see cref="EarnedInMonth"/> the amount the current month added; <see cref="Earned"/> the closing
/// balance; <see cref="TakenInMonth"/> the leave taken in the current month; <see cref="Taken"/> the total
/// taken so far; <see cref="Balance"/> the remaining balance.
/// </summary>
public sealed record PayslipLeaveDto(decimal CarriedOver,
                                     decimal EarnedInMonth,
                                     decimal Earned,
                                     decimal TakenInMonth,
                                     decimal Taken,
                                     decimal Balance);
