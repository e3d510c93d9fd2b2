using QuadaNex.Domain.Enums;

namespace QuadaNex.Domain.Payroll;

/// <summary>
/// Payroll parameters as data, for the simulator and any other
/// consumer that has no configured legal entity to read them from.
/// </summary>
public sealed record ProfileData(
    decimal DaysPerMonth,
    decimal HoursPerDay,
    bool SeniorityAuto,
    bool OvertimeAuto,
    RegularizationMode Regularization,
    NetRounding Rounding,
    bool HourlyPay = false);
