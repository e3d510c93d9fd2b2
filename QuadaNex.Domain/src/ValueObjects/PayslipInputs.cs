using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Domain.ValueObjects;

/// <summary>
/// Everything, month by month, that can turn a gross into a net other than the salary itself and the
/// contributions: absence, hours, overtime, the advance taken, the other earnings and the other
/// funds.
/// </summary>
/// <remarks>
/// <see cref="Empty"/> describes a normal month: nothing to add to the work done.
/// </remarks>
/// <param name="UnpaidDays">Working days of unexcused absence for the month.</param>
/// <param name="WorkedHolidays">Public holidays that were worked by the employee.</param>
/// <param name="DaysWorked">The working days effectively worked.</param>
/// <param name="Advance">Advance on salary paid during the month.</param>
/// <param name="Overtime">Overtime hours by rate band.</param>
/// <param name="Earnings">The other earnings granted on this payslip.</param>
/// <param name="Funds">The other funds: employee and employer amounts.</param>
/// <param name="Termination">The end-of-contract items, when the month is that of a termination.</param>
/// <param name="HoursWorked">The actual hours worked; <c>0</c> when not given.</param>
public sealed record PayslipInputs(
    decimal UnpaidDays,
    decimal WorkedHolidays,
    decimal DaysWorked,
    decimal Advance,
    IReadOnlyList<OvertimeEntry> Overtime,
    IReadOnlyList<EarningEntry> Earnings,
    IReadOnlyList<FundEntry> Funds,
    TerminationEntry? Termination,
    decimal HoursWorked = 0m)
{
    /// <summary>A normal month: no absence, no advance, nothing else.</summary>
    public static PayslipInputs Empty { get; } = new(
        UnpaidDays: 0m, WorkedHolidays: 0m, DaysWorked: 0m, Advance: 0m,
        Overtime: Array.Empty<OvertimeEntry>(),
        Earnings: Array.Empty<EarningEntry>(),
        Funds: Array.Empty<FundEntry>(),
        Termination: null);

    /// <exception cref="DomainException">Strict inputs.</exception>
    public void EnsureValid()
    {
        // Zero is accepted everywhere, which is what lets Empty pass; only strictly negative
        // values are refused, and the first failing check decides the message.
        if (UnpaidDays < 0m || WorkedHolidays < 0m || DaysWorked < 0m || HoursWorked < 0m || Advance < 0m)
        {
            throw new DomainException("Days, hours and advance cannot be negative.");
        }

        // Overtime lines may repeat a rate band, since no duplicate check is made on them here,
        // unlike earnings and funds.
        if (Overtime.Any(o => o.Hours < 0m || o.Rate < 0m))
        {
            throw new DomainException("Overtime hours and rates cannot be negative.");
        }

        if (Earnings.Any(e => e.Amount < 0m) || Funds.Any(f => f.EmployeeAmount < 0m || f.EmployerAmount < 0m))
        {
            throw new DomainException("Amounts cannot be negative.");
        }

        // Keys are compared by the equality of EarningId and FundId, so an earning or fund listed
        // twice in a month is rejected rather than summed; a list of two or more entries with the
        // same key fails even when their amounts differ.
        if (Earnings.GroupBy(e => e.EarningId).Any(g => g.Count() > 1) ||
            Funds.GroupBy(f => f.FundId).Any(g => g.Count() > 1))
        {
            throw new DomainException("An earning or a fund cannot be given twice on the same payslip.");
        }

        // A missing Termination skips this check entirely; a month with no contract end carries
        // null rather than an entry of zeros.
        if (Termination is { } end && (end.Notice < 0m || end.LeavePayout < 0m ||
                                       end.Severance < 0m || end.Damages < 0m))
        {
            throw new DomainException("End-of-contract amounts cannot be negative.");
        }
    }
}
