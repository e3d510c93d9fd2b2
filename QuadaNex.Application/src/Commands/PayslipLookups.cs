/*
 * Serves payslip inputs from the repositories and caches each answer by its arguments for the life
 * of the instance. The batch flag is fixed at construction and chooses the strategy. When it is
 * off, absences, loans, home loans, year-to-date totals, earnings and funds are queried on every
 * call. When it is on, each is loaded once for all employees and then filtered or looked up per
 * employee. Profiles, legal parameters, holidays and exercice periods are cached in both modes,
 * and nothing is ever evicted, so rows written after a first read are not seen by later calls on
 * the same instance.
 */
namespace QuadaNex.Application.Commands;

using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.Payroll;

/// <summary>
/// Information required to build a payslip, fetched either one payslip at a time or — for a
/// payroll run — once for the whole run and kept in memory, so that building a run's payslips
/// does not go back to the database once per payslip and per parameter. Nothing written to the
/// database is changed: this only changes how many times the existing queries are reached.
/// </summary>
internal sealed class PayslipLookups
{
    /// <summary>
    /// A null result is stored too, so an id with no profile is not queried again and goes straight
    /// to the default.
    /// </summary>
    private readonly Dictionary<Guid, Profile?>              _profiles      = new();
    /// <summary>
    /// Keyed by calendar day, so 09:00 and 17:00 on the same date share one lookup, answered with
    /// the time of whichever call came first.
    /// </summary>
    private readonly Dictionary<DateTime, LegalParameters>   _legal         = new();
    /// <summary>
    /// Keyed on the exact from/to pair including time, so any different range triggers a fresh
    /// query.
    /// </summary>
    private readonly Dictionary<(DateTime,DateTime), IReadOnlyList<PublicHoliday>> _holidays = new();
    private readonly Dictionary<Guid, IReadOnlyList<Period>> _exercicePeriods = new();
    // The absences asked for over the whole run, for every employee at once: the per-payslip
    // loads it replaces were just these same absences, filtered to one employee each time.
    private readonly Dictionary<(DateTime,DateTime), IReadOnlyList<Absence>> _absences    = new();
    private Profile? _default;
    /// <summary>
    /// This flag is kept separately from _default so that a missing default (null) is remembered
    /// and not fetched on every fallback.
    /// </summary>
    private bool     _defaultRead;
    /// <summary>
    /// These four are filled on the first batch call and reused afterwards; they stay null when not
    /// batching.
    /// </summary>
    private Dictionary<Guid, Earning>?        _earnings;
    private Dictionary<Guid, Fund>?           _funds;
    private ILookup<Guid, Loan>?              _loans;
    private ILookup<Guid, HomeLoan>?          _homeLoans;

    private readonly Dictionary<(Guid, int, int), IReadOnlyDictionary<Guid, YearToDate>> _yearToDates = new();
    private readonly bool                     _batch;

    public PayslipLookups(IProfileRepository profiles, ILegalParametersRepository legal,
        IEarningRepository earnings, IFundRepository funds, IPeriodRepository periods,
        IAbsenceRepository absences, IPublicHolidayRepository holidays, ILoanRepository loans,
        IHomeLoanRepository homeLoans, IPayslipRepository payslips, bool batch)
    {
        _profilesRepo = profiles;        _legalRepo = legal;           _earningsRepo = earnings;
        _fundsRepo = funds;              _periods = periods;           _absencesRepo = absences;
        _holidaysRepo = holidays;        _loansRepo = loans;           _homeLoansRepo = homeLoans;
        _payslips = payslips;            _batch = batch;
    }

    private readonly IProfileRepository         _profilesRepo;
    private readonly ILegalParametersRepository _legalRepo;
    private readonly IEarningRepository         _earningsRepo;
    private readonly IFundRepository            _fundsRepo;
    private readonly IPeriodRepository          _periods;
    private readonly IAbsenceRepository         _absencesRepo;
    private readonly IPublicHolidayRepository   _holidaysRepo;
    private readonly ILoanRepository            _loansRepo;
    private readonly IHomeLoanRepository        _homeLoansRepo;
    private readonly IPayslipRepository         _payslips;

    public async Task<Profile> ProfileAsync(Guid id, CancellationToken cancellationToken)
    {
        if (!_profiles.TryGetValue(id, out var profile))
            _profiles[id] = profile = await _profilesRepo.GetByIdAsync(id, cancellationToken);
        // Only a profile that is missing falls back to the default; the default is read at most
        // once per instance, and a DomainException is thrown if it is also missing.
        if (profile is not null) return profile;
        if (!_defaultRead) { _default = await _profilesRepo.GetDefaultAsync(cancellationToken); _defaultRead = true; }
        return _default ?? throw new DomainException("No payroll profile is defined.");
    }

    public async Task<LegalParameters> ParametersAsync(DateTime date, CancellationToken cancellationToken)
    {
        if (!_legal.TryGetValue(date.Date, out var value))
            _legal[date.Date] = value = await _legalRepo.GetApplicableAsync(date, cancellationToken);
        return value;
    }

    public async Task<IReadOnlyList<PublicHoliday>> HolidaysAsync(DateTime from, DateTime to,
        CancellationToken cancellationToken)
    {
        if (!_holidays.TryGetValue((from, to), out var value))
            _holidays[(from, to)] = value = await _holidaysRepo.ListAsync(from, to, cancellationToken);
        return value;
    }

    public async Task<IReadOnlyList<Period>> ExercicePeriodsAsync(Guid exerciceId, CancellationToken cancellationToken)
    {
        if (!_exercicePeriods.TryGetValue(exerciceId, out var value))
            _exercicePeriods[exerciceId] = value = await _periods.ListByExerciceAsync(exerciceId, cancellationToken);
        return value;
    }

    public async Task<IReadOnlyList<Absence>> AbsencesAsync(Guid employeeId, DateTime from, DateTime to,
        CancellationToken cancellationToken)
    {
        // Outside batch mode, the cache is bypassed and only this employee's rows are fetched.
        if (!_batch)
            return await _absencesRepo.ListAsync(employeeId, from, to, cancellationToken);
        // Every absence over the run, in one query: per employee the run is just a filter away.
        if (!_absences.TryGetValue((from, to), out var all))
            _absences[(from, to)] = all = await _absencesRepo.ListAsync(null, from, to, cancellationToken);
        // Copying into a new list gives each caller its own list, so changing it leaves the shared
        // cached run untouched.
        var kept = new List<Absence>();
        kept.AddRange(all.Where(a => a.EmployeeId == employeeId));
        return kept;
    }

    public async Task<IReadOnlyList<Loan>> LoansAsync(Guid employeeId, CancellationToken cancellationToken)
    {
        if (!_batch)
            return await _loansRepo.ListAsync(employeeId, cancellationToken);
        var kept = new List<Loan>();
        // Indexing an ILookup with an unknown key yields an empty sequence, so an employee without
        // loans gets an empty list rather than an error.
        kept.AddRange((_loans ??= (await _loansRepo.ListAsync(null, cancellationToken)).ToLookup(l => l.EmployeeId))[employeeId]);
        return kept;
    }

    public async Task<IReadOnlyList<HomeLoan>> HomeLoansAsync(Guid employeeId, CancellationToken cancellationToken)
    {
        if (!_batch)
            return await _homeLoansRepo.ListAsync(employeeId, cancellationToken);
        var kept = new List<HomeLoan>();
        kept.AddRange((_homeLoans ??= (await _homeLoansRepo.ListAsync(null, cancellationToken)).ToLookup(l => l.EmployeeId))[employeeId]);
        return kept;
    }

    public async Task<YearToDate> YearToDateAsync(Guid employeeId, Guid exerciceId,
        int sequence, int fortnight, CancellationToken cancellationToken)
    {
        if (!_batch)
            return await _payslips.GetYearToDateAsync(employeeId, exerciceId, sequence, fortnight, cancellationToken);
        // One query per (exercice, sequence, fortnight) fetches totals for every employee, and
        // later payslips of the same run read from that dictionary.
        if (!_yearToDates.TryGetValue((exerciceId, sequence, fortnight), out var totals))
            _yearToDates[(exerciceId, sequence, fortnight)] = totals =
                await _payslips.GetYearToDatesAsync(exerciceId, sequence, fortnight, cancellationToken);
        // An employee without totals for the run gets YearToDate.None.
        return totals.GetValueOrDefault(employeeId, YearToDate.None);
    }

    public async Task<IReadOnlyDictionary<Guid, Earning>> EarningsAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken)
    {
        // Non-batch loads only the requested ids. Batch ignores ids and returns every earning from
        // ListAsync(false), so callers must look ids up rather than enumerate the result.
        // ToDictionary throws if two rows share an Id.
        if (!_batch)
            return (await _earningsRepo.ListByIdsAsync(ids, cancellationToken)).ToDictionary(e => e.Id);
        return _earnings ??= (await _earningsRepo.ListAsync(false, cancellationToken)).ToDictionary(e => e.Id);
    }

    public async Task<IReadOnlyDictionary<Guid, Fund>> FundsAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken)
    {
        if (!_batch)
            return (await _fundsRepo.ListByIdsAsync(ids, cancellationToken)).ToDictionary(f => f.Id);
        // Follows the same pattern as earnings: the requested ids are ignored, and every fund is
        // cached on the first batch call.
        return _funds ??= (await _fundsRepo.ListAsync(false, cancellationToken)).ToDictionary(f => f.Id);
    }
}
