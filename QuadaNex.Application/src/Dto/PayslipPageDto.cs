namespace QuadaNex.Application.Dto;

/// <summary>A page of payslips (the slice plus the total and the whole-set summary).</summary>
public sealed record PayslipPageDto(IReadOnlyList<PayslipSummaryDto> Items,
                                    int Total,
                                    PayslipPeriodSummaryDto Summary);
