namespace QuadaNex.Application.Dto;

/// <summary>
/// Headcount and money roll-up over a set of payslips (a payroll page).
/// </summary>
public sealed record PayslipPeriodSummaryDto(int Total,
                                             int Draft,
                                             int Calculated,
                                             int Validated,
                                             int Paid,
                                             int WithResult,
                                             decimal Gross,
                                             decimal IncomeTax,
                                             decimal Net,
                                             decimal EmployerContributions)
{
    /// <summary>The empty roll-up (no payslips, zero headcount and zero money).</summary>
    public static PayslipPeriodSummaryDto Empty { get; } = new(0, 0, 0, 0, 0, 0,
        decimal.Zero, decimal.Zero, decimal.Zero, decimal.Zero);
}
