using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Application.Queries;

/// <summary>
/// Reads a payslip as its statement shows it — the totals line of the palette
/// (payslip §2.3): the month, the exercice up to and including that month,
/// net to pay between.
/// </summary>
public sealed record GetPayslipStatementQuery(Guid PayslipId);

/// <summary>Handles <see cref="GetPayslipStatementQuery"/>.</summary>
public sealed class GetPayslipStatementQueryHandler
    : IHandler<GetPayslipStatementQuery, PayslipStatementDto>
{
    private readonly IPayslipRepository _payslips;
    private readonly IEmployeeRepository _employees;
    private readonly IPeriodRepository _periods;
    private readonly IExerciceRepository _exercices;
    private readonly IProfileRepository _profiles;
    private readonly ILegalParametersRepository _legal;
    private readonly IAbsenceRepository _absences;
    private readonly IPublicHolidayRepository _holidays;
    private readonly ICompanyScopeProvider _companyScope;

    public GetPayslipStatementQueryHandler(
        IPayslipRepository payslips, IEmployeeRepository employees, IPeriodRepository periods,
        IExerciceRepository exercices, IProfileRepository profiles, ILegalParametersRepository legal,
        IAbsenceRepository absences, IPublicHolidayRepository holidays,
        ICompanyScopeProvider companyScope)
    {
        _payslips = payslips;
        _employees = employees;
        _periods = periods;
        _exercices = exercices;
        _profiles = profiles;
        _legal = legal;
        _absences = absences;
        _holidays = holidays;
        _companyScope = companyScope;
    }

    public async Task<PayslipStatementDto> HandleAsync(
        GetPayslipStatementQuery query, CancellationToken cancellationToken = default)
    {
        // Another company's payslip is simply not there — the boundary cannot leak.
        var payslip = await _payslips.GetByIdAsync(query.PayslipId, cancellationToken)
            ?? throw new DomainException("The payslip does not exist.");
        // A payslip of another company fails with the same message as a missing one, so the
        // response never reveals that the id exists elsewhere.
        if (payslip.CompanyId != _companyScope.CurrentCompanyId)
            throw new DomainException("The payslip does not exist.");

        // The exercice figures (payslip §2.3): the exercice up to and including this period.
        var employee = await _employees.GetByIdAsync(payslip.EmployeeId, cancellationToken)
            ?? throw new DomainException("The employee of the payslip does not exist.");
        var period = await _periods.GetByIdAsync(payslip.PeriodId, cancellationToken)
            ?? throw new DomainException("The period of the payslip does not exist.");
        var current = await _exercices.GetByIdAsync(period.ExerciceId, cancellationToken)
            ?? throw new DomainException("The exercice of the payslip does not exist.");

        // The repository figures cover the exercice through this period and fortnight; whether
        // they already include this payslip is not shown here, and its result is added below.
        var totals = await _payslips.GetExerciceTotalsAsync(
            employee.Id, current.Id, period.Sequence, payslip.Fortnight, cancellationToken);

        // The payslip's own result lines are added to the exercice totals.
        var result = payslip.Result;
        // A payslip with no result yet adds nothing, so the statement shows only the earlier
        // exercice figures.
        if (result is not null) totals = totals.Add(result);

        var leave = await LeaveAsync(employee, period, current, cancellationToken);
        return new PayslipStatementDto(payslip.Id, totals, leave);
    }

    /// <summary>
    /// The leave figures for the same spans as the totals (payslip §2.3): the
    /// balance carried through each earlier exercice from its validated months,
    /// then for the current exercice the validated months before this period
    /// plus this period's own earned days.
    /// </summary>
    private async Task<PayslipLeaveDto> LeaveAsync(
        Employee employee, Period period, Exercice current, CancellationToken cancellationToken)
    {
        var profiles = await _profiles.ListAsync(cancellationToken);
        var profileMap = profiles.ToDictionary(p => p.Id);
        // The profile marked as default is used first, otherwise any listed profile; with no
        // profile at all the statement cannot be built.
        var defaultProfile = await _profiles.GetDefaultAsync(cancellationToken)
            ?? profileMap.Values.FirstOrDefault()
            ?? throw new DomainException("No payroll profile is defined.");

        var validated = (await _payslips.ListValidatedPeriodIdsAsync(employee.Id, cancellationToken)).ToHashSet();
        var carried = 0m;
        // Exercices are walked oldest first up to the current one, so each balance carries into
        // the next; a later exercice never counts.
        foreach (var exercice in (await _exercices.ListAsync(cancellationToken))
                     .Where(e => e.StartDate <= current.StartDate).OrderBy(e => e.StartDate))
        {
            var isCurrent = exercice.Id == current.Id;
            // The carry into this exercice is worked out from the balance left by the previous
            // one, starting from zero before the oldest.
            carried = LeaveSupport.CarriedInto(employee, exercice, carried);
            // Earlier exercices count all their validated periods; the current one counts only
            // validated periods before this one, since this period is added separately.
            var months = (await _periods.ListByExerciceAsync(exercice.Id, cancellationToken))
                .Where(p => isCurrent
                    ? p.Sequence < period.Sequence && validated.Contains(p.Id)
                    : validated.Contains(p.Id))
                .ToList();
            var week = LeaveSupport.WorkingWeek(employee, exercice, profileMap, defaultProfile);
            var publicHolidays = await _holidays.ListAsync(exercice.StartDate, exercice.EndDate, cancellationToken);
            var leave = await _absences.ListAsync(employee.Id, exercice.StartDate, exercice.EndDate, cancellationToken);

            // A past exercice only feeds the running balance: earned minus taken, for example 5
            // carried + 25 earned - 20 taken leaves 10.
            if (!isCurrent)
            {
                var earned = LeaveSupport.Round(await LeaveSupport.EarnedAsync(_legal, employee, months, cancellationToken));
                var taken = LeaveSupport.Taken(leave, week, publicHolidays, exercice.StartDate, exercice.EndDate);
                carried = LeaveCalculator.Balance(carried, earned, taken);
                continue;
            }

            // This period's own earned days are counted whether or not it is validated.
            var inMonth = LeaveSupport.Round(
                await LeaveSupport.EarnedAsync(_legal, employee, [period], cancellationToken));
            var earnedTotal = LeaveSupport.Round(
                await LeaveSupport.EarnedAsync(_legal, employee, months, cancellationToken)) + inMonth;
            // Leave taken in the month covers only this period's dates, while the balance uses
            // everything taken from the exercice start to the period end.
            var takenInMonth = LeaveSupport.Taken(leave, week, publicHolidays, period.StartDate, period.EndDate);
            var balancedTo = LeaveSupport.Taken(leave, week, publicHolidays, exercice.StartDate, period.EndDate);
            return new PayslipLeaveDto(
                carried, inMonth, earnedTotal, takenInMonth, balancedTo,
                LeaveCalculator.Balance(carried, earnedTotal, balancedTo));
        }
        // Reached only when the current exercice is not in the listed exercices; the balance is
        // then the carry alone, with nothing earned or taken.
        return new PayslipLeaveDto(carried, 0, 0, 0, 0, carried);
    }
}
