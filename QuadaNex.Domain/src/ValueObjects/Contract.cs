using QuadaNex.Domain.Enums;

namespace QuadaNex.Domain.ValueObjects;

/// <summary>
/// The employee's employment contract.
/// At MVP a contractual change (new terms, new amending state) replaces this same value.
/// </summary>
/// <param name="Type">Regular or apprenticeship — drives the AMO employer rate.</param>
/// <param name="StartDate">Date the contract takes effect.</param>
/// <param name="EndDate">Contract end date; <c>null</c> for an open-ended (CDI) contract.</param>
/// <param name="ProfileId">Links the contract to the employee's identity profile.</param>
/// <param name="Frequency">Payment cadence — monthly, weekly, daily, or a fixed single-payment date.</param>
/// <param name="Regime">Compensation regime; may be <c>null</c>.</param>
/// <param name="TerminationReason">Free text for the contract-termination flow.</param>
/// <param name="HourlyPay">
/// Hourly employees only, where <see cref="PaymentFrequency"/> is <c>Monthly</c>: the salary is
/// paid from the hours actually recorded in the attendance grid (shortfall deducted, overtime paid)
/// rather than as a flat agreed amount.
/// </param>
public sealed record Contract(
    Guid Id,
    ContractType Type,
    DateTime StartDate,
    DateTime? EndDate,
    Guid ProfileId,
    PaymentFrequency Frequency,
    string? Regime,
    string? TerminationReason,
    bool HourlyPay = false)
{
    /// <summary>True if the contract is in effect on <paramref name="day"/> (inclusive on both ends).</summary>
    public bool CoversDay(DateTime day) =>
        day.Date >= StartDate.Date && (EndDate is null || day.Date <= EndDate.Value.Date);
}
