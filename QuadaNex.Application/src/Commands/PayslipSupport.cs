/*
 * Runs the calculation of one payslip and writes its result back onto it. GetPeriodAsync fetches
 * the period and checks that it belongs to the company. CalculateAsync then resolves the contract,
 * salary, profile and legal parameters, preferring the period end and falling back to the period
 * start. It adds automatic unpaid days, loan and home-loan instalments, earnings, funds,
 * termination figures and year-to-date totals, and hands all of it to PayrollEngine.Calculate.
 * Every lookup goes through one PayslipLookups, and EnsurePeriodOpen is a separate guard that
 * CalculateAsync does not call itself.
 */
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.Payroll;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Shared work of the handlers that calculate a payslip: inputs, period and review.
/// </summary>
internal static class PayslipSupport
{
    /// <summary>The period of the payslip, in its company — otherwise an error.</summary>
    public static async Task<Period> GetPeriodAsync(IPeriodRepository periods, Guid periodId, Guid companyId,
        CancellationToken cancellationToken)
    {
        var period = await periods.GetByIdAsync(periodId, cancellationToken);

        // A period of another company is rejected with the same message as a period that does not
        // exist.
        return period is null || period.CompanyId != companyId
            ? throw new DomainException("The period does not exist.")
            : period;
    }

    /// <summary>The inputs of a closed period cannot be changed.</summary>
    public static void EnsurePeriodOpen(Period period)
    {
        if (!period.IsOpen) throw new DomainException("The period " + period.Label + " is closed.");
    }

    /// <summary>
    /// Calculates the payslip from the employee, his profile, the legal parameters and the inputs
    /// stored on it, and applies the result to the payslip.
    /// </summary>
    public static async Task CalculateAsync(Payslip payslip, Employee employee, Period period,
        IProfileRepository profiles, ILegalParametersRepository legal, IEarningRepository earnings,
        IFundRepository funds, IPayslipRepository payslips, IPeriodRepository periods,
        IAbsenceRepository absences, IPublicHolidayRepository holidays, ILoanRepository loans,
        IHomeLoanRepository homeLoans, CancellationToken cancellationToken,
        PayslipLookups? lookups = null)
    {
        // A caller may pass lookups shared across several payslips; otherwise a non-batch one is
        // built here from the repositories given.
        lookups ??= new PayslipLookups(profiles, legal, earnings, funds, periods, absences, holidays,
            loans, homeLoans, payslips, batch: false);
        // The contract in force at the period end wins, and one in force only at the start (for
        // example, ended mid-period) is used otherwise; the salary below follows the same order.
        var contract = employee.ContractOn(period.EndDate) ?? employee.ContractOn(period.StartDate)
            ?? throw new DomainException(employee.FullName + " has no contract in " + period.Label + ".");
        var salary = employee.SalaryOn(period.EndDate) ?? employee.SalaryOn(period.StartDate)
            ?? throw new DomainException(employee.FullName + " has no salary on " + period.EndDate.ToString("d") + ".");
        var profile = await lookups.ProfileAsync(contract.ProfileId, cancellationToken);
        var parameters = await lookups.ParametersAsync(period.EndDate, cancellationToken)
            ?? throw new DomainException("No legal parameters apply on " + period.EndDate.ToString("d") + ": add them in Paramétrage.");

        // For this frequency the unpaid days come from the absences of the period; without hourly
        // pay the days outside employment are added to them.
        var autoUnpaid = contract.Frequency == Domain.Enums.PaymentFrequency.Monthly
            ? AbsenceCalculator.UnpaidDays(
                await lookups.AbsencesAsync(employee.Id, period.StartDate, period.EndDate, cancellationToken),
                profile.WorkingWeek, await lookups.HolidaysAsync(period.StartDate, period.EndDate, cancellationToken),
                period.StartDate, period.EndDate) : 0m;

        if (contract.Frequency == Domain.Enums.PaymentFrequency.Monthly && !contract.HourlyPay)
        {
            autoUnpaid += AbsenceCalculator.DaysOutsideEmployment(profile.WorkingWeek, employee.HireDate,
                employee.TerminationDate, period.StartDate, period.EndDate);
        }

        // A payslip of the first fortnight settles no instalment.
        var settlesInstalments = payslip.Fortnight != 1;

        // LoanSupport.DueAsync returns pairs whose second item is summed as the deduction. On a
        // first-fortnight payslip the deduction is set to zero. The same amount is later added to
        // the advance passed to the engine.
        var loanDeduction = settlesInstalments
            ? (await LoanSupport.DueAsync(loans, await lookups.LoansAsync(employee.Id, cancellationToken), period.EndDate, payslip.Id, cancellationToken)).Sum(x => x.Item2)
            : 0m;
        payslip.SetLoanDeduction(loanDeduction);
        // Null on a first-fortnight payslip, so the engine then receives no home loan data.
        var homeLoanData = settlesInstalments
            ? HomeLoanData(await lookups.HomeLoansAsync(employee.Id, cancellationToken), period) : null;
        var inputs = payslip.Inputs;

        var earningMap = await lookups.EarningsAsync(inputs.Earnings.Select(e => e.EarningId), cancellationToken);
        var fundMap = await lookups.FundsAsync(inputs.Funds.Select(f => f.FundId), cancellationToken);

        // Every stored earning must still exist, and one missing id fails the whole calculation
        // instead of being skipped. ToList runs the check here, before the engine is called; the
        // funds below are checked the same way.
        var earningInputs = inputs.Earnings.Select(e =>
        {
            if (!earningMap.TryGetValue(e.EarningId, out var earning))
                throw new DomainException("An earning of the payslip no longer exists.");

            return earning.ToInput(e.Amount);
        }).ToList();

        var fundInputs = inputs.Funds.Select(f =>
        {
            if (!fundMap.TryGetValue(f.FundId, out var fund))
                throw new DomainException("A fund of the payslip no longer exists.");

            return fund.ToInput(f.EmployeeAmount, f.EmployerAmount);
        }).ToList();

        // The last period of the exercise, outside the first fortnight, makes the last payslip.
        var periodsOfExercise = await lookups.ExercicePeriodsAsync(period.ExerciceId, cancellationToken);
        // Example: with sequences 1 to 12, period 12 is last for fortnight 0 or 2 but not for
        // fortnight 1. Max throws if the exercise has no periods.
        var last = period.Sequence == periodsOfExercise.Max(p => p.Sequence) && payslip.Fortnight != 1;

        // The year to date of the employee before this payslip.
        var ytd = await lookups.YearToDateAsync(employee.Id, period.ExerciceId,
            period.Sequence, payslip.Fortnight, cancellationToken);

        // With no family record on that date, zero dependants are passed to the engine.
        var family = employee.FamilyOn(period.EndDate);

        // The engine receives the unpaid days as entered plus automatic days, and the advance as
        // entered plus the loan deduction.
        var result = PayrollEngine.Calculate(new PayrollInput(
            Period: new Domain.Payroll.PeriodData(period.StartDate, period.EndDate, payslip.Fortnight, last),
            Employee: new EmployeeData(
                contract.Type, contract.Frequency, employee.HireDate, family?.Dependants ?? 0,
                contract.Regime, null),
            Profile: profile.ToData(hourlyPay: contract.HourlyPay), Legal: parameters.Content,
            Salary: salary.BaseSalary,
            UnpaidDays: inputs.UnpaidDays + autoUnpaid,
            WorkedHolidays: inputs.WorkedHolidays, DaysWorked: inputs.DaysWorked,
            Overtime: inputs.Overtime.Select(o => new OvertimeInput(o.Rate, o.Hours)).ToList(),
            Earnings: earningInputs, Funds: fundInputs,
            Advance: inputs.Advance + loanDeduction,
            HomeLoan: homeLoanData,
            Termination: inputs.Termination is null ? null : TerminationOf(inputs.Termination, employee, period,
                salary.BaseSalary, profile, contract.HourlyPay, parameters.Content.Severance),
            YearToDate: ytd,
            HoursWorked: inputs.HoursWorked));

        // Besides the figures, the payslip records which profile and legal parameter set were
        // used, and the status of those parameters.
        payslip.ApplyResult(result, profile.Id, parameters.Id, parameters.Status);
    }

    /// <summary>
    /// The entered notice, leave payout, severance and damages are always passed on. Computed
    /// severance and damages are added from the years of service between hire and termination, or
    /// the period end when no termination date is set.
    /// </summary>
    private static TerminationInput TerminationOf(
        TerminationEntry t,
        Employee employee,
        Period period,
        decimal baseSalary,
        Profile profile,
        bool hourlyPay,
        SeveranceRule rule)
    {
        // With hourly pay and no reference salary only the amounts entered are kept.
        if (t.ReferenceSalary is null && hourlyPay)
            return new TerminationInput(t.Notice, t.LeavePayout, t.Severance, t.Damages, null, null);

        // Example: with no reference salary and monthly pay, the base salary of the period is used
        // as the reference.
        var reference = t.ReferenceSalary ?? baseSalary;
        var years = ServiceLength.Years(employee.HireDate, employee.TerminationDate ?? period.EndDate);

        return new TerminationInput(
            t.Notice, t.LeavePayout, t.Severance, t.Damages,
            TerminationCalculator.Severance(years, reference, profile.HoursPerDay, profile.DaysPerMonth, rule),
            TerminationCalculator.Damages(years, reference, rule));
    }

    /// <summary>
    /// Only loans with an instalment falling inside the period count. A social loan adds principal
    /// plus interest, and any other type adds interest only. For example, social 100 + 20 and
    /// another 50 + 10 give 130. The other two arguments are fixed at 0 and false.
    /// </summary>
    private static HomeLoanData? HomeLoanData(IReadOnlyList<Domain.Entities.HomeLoan> homeLoans, Period period)
    {
        var due = homeLoans.Select(l => (l, instalment: l.InstalmentIn(period.StartDate, period.EndDate)))
            .Where(x => x.instalment is not null).ToList();

        return due.Count == 0 ? null : new HomeLoanData(
            due.Sum(x => x.l.Type == Domain.Enums.HomeLoanType.Social
                ? x.instalment!.Principal + x.instalment.Interest : x.instalment!.Interest), 0m, false);
    }
}
