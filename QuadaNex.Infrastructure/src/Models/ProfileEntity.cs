namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Profile table: pay profile with schedule settings and the seniorityAuto and overtimeAuto flags.
/// </summary>
public sealed class ProfileEntity
{
    public Guid Id { get; set; }

    public Guid CompanyId { get; set; }

    public string Name { get; set; } = null!;

    public bool IsDefault { get; set; }

    public decimal DaysPerMonth { get; set; }

    public decimal HoursPerDay { get; set; }

    /// <summary>
    /// WorkingWeek is a non-nullable string whose format is not given here.
    /// </summary>
    public string WorkingWeek { get; set; } = null!;

    public bool SeniorityAuto { get; set; }

    public bool OvertimeAuto { get; set; }

    /// <summary>
    /// HourlyPay also exists on ContractEntity, so the profile and the contract can each carry the
    /// flag.
    /// </summary>
    public bool HourlyPay { get; set; }

    public string? PayslipModel { get; set; }

    public int Regularization { get; set; }

    public int Rounding { get; set; }
}
