/*
 * Works out each active employee's paid-leave position for a target exercice by replaying, oldest
 * first, every exercice that starts on or before it. For each replayed exercice it gathers the
 * periods in which each employee has a Validated or Paid payslip. It then gets carried, acquired
 * and taken leave from LeaveSupport and folds them into a running balance per employee with
 * LeaveCalculator.Balance. That running dictionary links one exercice to the next, and rows are
 * produced only for the target exercice.
 */
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Application.Queries;

/// <summary>Reads paid-leave balances for an exercice, mirroring the payroll processing's own leave accounting (the processing
/// stores no balance, so a balance is the previous exercice's balance plus the exercice's acquisitions less taken leave).</summary>
public sealed record GetLeaveBalancesQuery(Guid ExerciceId) : IQuery<IReadOnlyList<LeaveBalanceDto>>;

/// <summary>Handles <see cref="GetLeaveBalancesQuery"/>: every active employee's leave position for the exercice.</summary>
public sealed class GetLeaveBalancesQueryHandler : IHandler<GetLeaveBalancesQuery, IReadOnlyList<LeaveBalanceDto>>
{
    private readonly IExerciceRepository _exercices;
    private readonly IPeriodRepository _periods;
    private readonly IPayslipRepository _payslips;
    private readonly IEmployeeRepository _employees;
    private readonly IProfileRepository _profiles;
    private readonly ILegalParametersRepository _legal;
    private readonly IAbsenceRepository _absences;
    private readonly IPublicHolidayRepository _holidays;
    private readonly ICompanyScopeProvider _companyScope;

    /// <summary>Initialises the handler.</summary>
    public GetLeaveBalancesQueryHandler(IExerciceRepository exercices, IPeriodRepository periods, IPayslipRepository payslips,
        IEmployeeRepository employees, IProfileRepository profiles, ILegalParametersRepository legal, IAbsenceRepository absences,
        IPublicHolidayRepository holidays, ICompanyScopeProvider companyScope)
    {
        _exercices = exercices;
        _periods = periods;
        _payslips = payslips;
        _employees = employees;
        _profiles = profiles;
        _legal = legal;
        _absences = absences;
        _holidays = holidays;
        _companyScope = companyScope;
    }

    public async Task<IReadOnlyList<LeaveBalanceDto>> HandleAsync(GetLeaveBalancesQuery query, CancellationToken cancellationToken = default)
    {
        var loadedTarget = await _exercices.GetByIdAsync(query.ExerciceId, cancellationToken);
        if (loadedTarget is not { } target)
        {
            throw new DomainException("The exercice does not exist.");
        }

        // A missing exercice and one from another company raise the same message, so a caller
        // cannot tell the two cases apart.
        if (target.CompanyId != _companyScope.CurrentCompanyId)
        {
            throw new DomainException("The exercice does not exist.");
        }

        // Sorting by employee number, ignoring case, sets the order of the returned rows; only
        // these active employees get balances or rows.
        var staff = (await _employees.ListAsync(activeOnly: true, null, cancellationToken)).OrderBy(e => e.Number, StringComparer.OrdinalIgnoreCase).ToList();
        var loadedProfiles = await _profiles.ListAsync(cancellationToken);
        var profileMap = loadedProfiles.ToDictionary(p => p.Id);
        // With no default profile the first loaded profile is used, and it fails only when no
        // profile exists at all.
        var defaultProfile = await _profiles.GetDefaultAsync(cancellationToken) ?? profileMap.Values.FirstOrDefault()
            ?? throw new DomainException("No payroll profile is defined.");
        // Every employee starts at zero before the earliest replayed exercice, and each exercice's
        // closing balance is stored here so that CarriedInto can read it for the next one.
        var balances = staff.ToDictionary(e => e.Id, _ => 0m);
        var result = new List<LeaveBalanceDto>();

        var exercices = await _exercices.ListAsync(cancellationToken);
        // The target itself is included because its start date equals its own; ascending start
        // order is what lets each carry build on the previous exercice's closing balance.
        foreach (var exercice in exercices.Where(e => e.StartDate <= target.StartDate).OrderBy(e => e.StartDate))
        {
            var periods = (await _periods.ListByExerciceAsync(exercice.Id, cancellationToken)).OrderBy(p => p.Sequence).ToList();
            // Keyed by employee id, this holds the distinct periods in which that employee has a
            // counted payslip.
            var worked = new Dictionary<Guid, List<Period>>();
            foreach (var period in periods)
            {
                var payslips = await _payslips.ListByPeriodAsync(period.Id, null, cancellationToken);
                foreach (var slip in payslips)
                {
                    if (slip.Status is not (PayslipStatus.Validated or PayslipStatus.Paid))
                    {
                        continue;
                    }

                    if (!worked.TryGetValue(slip.EmployeeId, out var list))
                    {
                        worked[slip.EmployeeId] = list = new List<Period>();
                    }

                    // Several counted payslips for one employee in the same period still add that
                    // period only once.
                    if (!list.Contains(period))
                    {
                        list.Add(period);
                    }
                }
            }

            var publicHolidays = await _holidays.ListAsync(exercice.StartDate, exercice.EndDate, cancellationToken);
            foreach (var employee in staff)
            {
                var carried = LeaveSupport.CarriedInto(employee, exercice, balances[employee.Id]);
                // An employee with no counted payslip in this exercice passes an empty period list
                // rather than null.
                var acquired = LeaveSupport.Round(
                    await LeaveSupport.EarnedAsync(_legal, employee, worked.GetValueOrDefault(employee.Id) ?? new List<Period>(), cancellationToken));
                var week = LeaveSupport.WorkingWeek(employee, exercice, profileMap, defaultProfile);
                var taken = LeaveSupport.Taken(await _absences.ListAsync(employee.Id, exercice.StartDate, exercice.EndDate, cancellationToken), week, publicHolidays,
                    exercice.StartDate, exercice.EndDate);
                // Overwriting the running balance here makes it the carry input when the loop
                // reaches the next, later exercice.
                balances[employee.Id] = LeaveCalculator.Balance(carried, acquired, taken);

                // Exercices before the target only update balances; rows are added only on the
                // target's pass.
                if (exercice.Id == target.Id)
                {
                    result.Add(new LeaveBalanceDto(employee.Id, employee.Number, employee.FullName, carried, acquired, taken, balances[employee.Id]));
                }
            }
        }

        return result;
    }
}
