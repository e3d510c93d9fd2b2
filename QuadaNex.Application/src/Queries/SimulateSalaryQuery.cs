/*
 * Checks a salary simulation request and loads the payroll profile, the legal parameters at month
 * end, the chosen earnings and the chosen funds. It then runs one payroll calculation for the
 * calendar month holding the date. A local factory builds the payroll input for any base salary.
 * For a net amount, SalarySimulator.BaseForNet gets that factory and returns the gross together
 * with its result. For a gross amount, PayrollEngine.Calculate runs once.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Application.Queries;

/// <summary>
/// What-if simulation of a salary with one profile, outside any payslip (no year-to-date):
/// from a gross amount, or from a net amount through SalarySimulator.
/// Legal parameters are those in effect at the month end.
/// </summary>
public sealed record SimulateSalaryQuery(
    DateTime Date,
    decimal Amount,
    bool AmountIsNet,
    ContractType Contract,
    PaymentFrequency Frequency,
    string Regime,
    Guid? ProfileId,
    int Dependants,
    DateTime? HireDate,
    IReadOnlyList<SimulatedEarning> Earnings,
    IReadOnlyList<Guid> FundIds,
    bool HourlyPay = false) : IQuery<SalarySimulationDto>;

public sealed class SimulateSalaryQueryHandler(
    IProfileRepository profiles,
    ILegalParametersRepository legal,
    IEarningRepository earnings,
    IFundRepository funds) : IHandler<SimulateSalaryQuery, SalarySimulationDto>
{
    public async Task<SalarySimulationDto> HandleAsync(
        SimulateSalaryQuery q, CancellationToken cancellationToken = default)
    {
        if (q.Amount <= 0)
            throw new DomainException("The amount to simulate must be positive.");
        if (q.Dependants < 0)
            throw new DomainException("The number of dependants cannot be negative.");

        // An id that is missing or not found falls back to the default profile, and the call fails
        // only when neither profile exists.
        var profile = (q.ProfileId is { } id ? await profiles.GetByIdAsync(id, cancellationToken) : null)
                      ?? await profiles.GetDefaultAsync(cancellationToken)
                      ?? throw new DomainException("No payroll profile is defined.");

        var start = new DateTime(q.Date.Year, q.Date.Month, 1);
        // A date in a 30-day month gives a period from the 1st to the 30th.
        var end = start.AddMonths(1).AddDays(-1);
        var parameters = await legal.GetApplicableAsync(end, cancellationToken)
                         ?? throw new DomainException($"No legal parameters apply on {end:d}: add them in Paramétrage.");

        var earningMap = (await earnings.ListByIdsAsync(
                q.Earnings.Select(e => e.EarningId), cancellationToken))
            .ToDictionary(e => e.Id);
        // Each requested earning becomes its own input, even when an id repeats, and any id the
        // repository does not return fails the whole simulation.
        var earningInputs = q.Earnings.Select(e => earningMap.TryGetValue(e.EarningId, out var row)
                ? row.ToInput(e.Amount)
                : throw new DomainException("An earning of the simulation no longer exists."))
            .ToList();
        // Fund ids the repository does not return are dropped rather than rejected.
        var fundInputs = (await funds.ListByIdsAsync(q.FundIds, cancellationToken))
            .Select(f => f.ToInput(0m, 0m)).ToList();

        var data = profile.ToData(q.HourlyPay);
        var employee = new EmployeeData(q.Contract, q.Frequency, q.HireDate, q.Dependants,
            string.IsNullOrWhiteSpace(q.Regime) ? "DEFAULT" : q.Regime);

        // Only the salary varies, so the net search can call this as many times as it needs. When
        // hours are paid, the hours are days times hours per day, for example 26 × 8 = 208.
        PayrollInput InputFor(decimal salary) => new PayrollInput(
            new PeriodData(start, end),
            employee,
            data,
            parameters.Content,
            salary,
            0,
            0,
            data.DaysPerMonth,
            [],
            earningInputs,
            fundInputs,
            0,
            null,
            null,
            YearToDate.None,
            data.HourlyPay ? data.DaysPerMonth * data.HoursPerDay : 0);

        decimal grossAmount;
        PayrollResult result;
        if (q.AmountIsNet)
            (grossAmount, result) = SalarySimulator.BaseForNet(InputFor, q.Amount);
        else
            result = PayrollEngine.Calculate(InputFor(grossAmount = q.Amount));

        // For a gross request, grossAmount is the amount that was given.
        return new SalarySimulationDto(grossAmount, result, parameters.Label, parameters.Status, data.HourlyPay);
    }
}
