/*
 * Backs a payslip card: it keeps the payslip returned by the payslip service, copies its inputs
 * into editable properties and row collections, and exposes formatted texts for the employee, the
 * period and the calculation result. A payslip is opened through OpenAsync, which calls Load and
 * then LoadContextAsync; every save or status change goes through RunAsync, which sends the inputs
 * rebuilt by BuildInputs and reloads the returned payslip in the same two steps. The _isBusy flag,
 * the payslip status and the access rights together decide which commands are enabled. The host
 * must set Confirm and ShowTermination: while they are null, validation, deletion and the
 * termination editor return without doing anything, because a null result never equals true.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Security;
using QuadaNex.Client.Wpf.Models;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Client.Wpf.Services.Printing;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;
using QuadaNex.Domain.ValueObjects;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Bulletin de paie : le moteur de calcul donne le brut, les cotisations, l'IR et le net.
/// Le comptable renseigne les entrées du mois (absences, primes, heures
/// supplémentaires, avances), voit le détail du calcul mis à jour, puis valide.
/// </summary>
public sealed class PayslipCardViewModel : ObservableBase, ICardViewModel
{
    /// <summary>
    /// Used as the card caption when no payslip is loaded, and as the title of every notification.
    /// </summary>
    private const string ScreenTitle = "Bulletins de paie";

    private readonly IPayslipService _payslips;
    private readonly IParametersService _parameters;
    private readonly IEmployeeService _employees;
    private readonly IExerciceService _exercices;
    private readonly IAbsenceService _absences;
    private readonly ILoanService _loans;
    private readonly Coordinators.IPrintCoordinator _prints;
    private readonly INotificationService _notifications;

    /// <summary>
    /// Last payslip loaded. It stays null until Load runs, and most display properties and command
    /// conditions read it.
    /// </summary>
    private PayslipDto? _payslip;
    /// <summary>
    /// Set by LoadContextAsync. Until then the employee texts show empty values or dashes.
    /// </summary>
    private EmployeeDto? _employee;
    private decimal _unpaidDays;
    private decimal _workedHolidays;
    private decimal _daysWorked;
    private decimal _hoursWorked;
    /// <summary>
    /// Set only when one of the exercises contains the payslip's period. While it is null, the
    /// contract, salary, family and absence lookups take every entry, with no date filter.
    /// </summary>
    private PeriodDto? _period;
    private decimal _advance;
    /// <summary>
    /// Copied from the payslip inputs and replaced by the termination editor. BuildInputs sends it
    /// only when HasTermination is true.
    /// </summary>
    private TerminationEntry? _termination;
    /// <summary>
    /// Set by RunAsync and DeleteAsync so that the edit and status commands stay disabled while a
    /// call is running.
    /// </summary>
    private bool _isBusy;

    /// <summary>
    /// Raised with the id of the returned payslip after each successful save or status change.
    /// </summary>
    public event EventHandler<Guid>? Saved;

    public event EventHandler? CloseRequested;

    public event EventHandler? Deleted;

    public PayslipCardViewModel(IPayslipService payslips, IParametersService parameters,
        IEmployeeService employees, IExerciceService exercices, IAbsenceService absences,
        ILoanService loans, Coordinators.IPrintCoordinator prints,
        INotificationService notifications, ClientAccess access)
    {
        _payslips = payslips;
        _parameters = parameters;
        _employees = employees;
        _exercices = exercices;
        _absences = absences;
        _loans = loans;
        _prints = prints;
        _notifications = notifications;
        // The rights are read once here, so the captured values stay fixed for the life of the
        // view model. Only the delete check queries access again each time.
        var canModify = access.Can(SecurityModule.Payroll, AccessRight.Modify);
        var canValidate = access.Can(SecurityModule.Payroll, AccessRight.Validate);

        // Save and Calculate both call SaveAsync, so recalculating and saving are the same
        // request.
        SaveCommand = new RelayCommand(_ => _ = SaveAsync(),
            _ => canModify && IsEditable && !_isBusy);
        CalculateCommand = new RelayCommand(_ => _ = SaveAsync(),
            _ => canModify && IsEditable && !_isBusy);
        // Each status transition is enabled only from its source status: Calculated to Validated,
        // Validated back to Calculated or on to Paid, and Paid back to Validated.
        ValidateCommand = new RelayCommand(_ => _ = ChangeStatusAsync(PayslipAction.Validate),
            _ => canValidate && _payslip?.Status == PayslipStatus.Calculated && !_isBusy);
        BackCommand = new RelayCommand(_ => _ = ChangeStatusAsync(PayslipAction.BackToCalculated),
            _ => canValidate && _payslip?.Status == PayslipStatus.Validated && !_isBusy);
        PaidCommand = new RelayCommand(_ => _ = ChangeStatusAsync(PayslipAction.MarkPaid),
            _ => canValidate && _payslip?.Status == PayslipStatus.Validated && !_isBusy);
        UnpaidCommand = new RelayCommand(_ => _ = ChangeStatusAsync(PayslipAction.UndoPaid),
            _ => canValidate && _payslip?.Status == PayslipStatus.Paid && !_isBusy);
        DeleteCommand = new RelayCommand(_ => _ = DeleteAsync(),
            _ => access.Can(SecurityModule.Payroll, AccessRight.Delete) && IsEditable && !_isBusy);
        // Printing and e-mailing require a calculated result. They do not check _isBusy.
        PrintCommand = new RelayCommand(_ => _ = PrintAsync(), _ => _payslip?.Result is not null);
        EmailCommand = new RelayCommand(_ => _ = PrintAsync(email: true), _ => _payslip?.Result is not null);
        CloseCommand = new RelayCommand(_ => CloseRequested?.Invoke(this, EventArgs.Empty));
        // The editor opens for input on an editable payslip, or read-only on a locked payslip that
        // already has a termination.
        TerminationCommand = new RelayCommand(_ => _ = EditTerminationAsync(),
            _ => _payslip is not null && (IsEditable || HasTermination));
        // Not awaited. Any failure is reported through a notification inside LoadCatalogsAsync.
        _ = LoadCatalogsAsync();
    }

    // ---------- Affichage ----------

    public Guid Id => _payslip?.Id ?? Guid.Empty;
    public string? Etag => _payslip?.Etag;
    /// <summary>
    /// Before a payslip is loaded, the tab shows a generic label.
    /// </summary>
    public string TabTitle => _payslip is null ? "Bulletin" : $"Bulletin {_payslip.EmployeeNumber} {_payslip.PeriodLabel}";
    public string Caption => _payslip is null ? ScreenTitle : $"Bulletin {_payslip.Number} · {_payslip.PeriodLabel}";
    public string Title => _payslip?.EmployeeName ?? string.Empty;
    public string StatusText => _payslip is not null ? Texts.Label(_payslip.Status) : string.Empty;
    public PayslipStatus? Status => _payslip?.Status;
    public string? Number => _payslip?.Number;
    public string PeriodInfo => _payslip is not null ? $"Période : {_payslip.PeriodLabel}" : string.Empty;
    /// <summary>
    /// Same value as IsEditable, which defaults to false when no payslip is loaded.
    /// </summary>
    public bool CanRecalculate => IsEditable;
    public bool IsCalculated => _payslip?.Status == PayslipStatus.Calculated;
    public bool IsValidated => _payslip?.Status == PayslipStatus.Validated;
    public bool IsPaid => _payslip?.Status == PayslipStatus.Paid;
    public bool IsEditable => _payslip?.IsEditable ?? false;

    public bool HasWarning => WarningText is not null;

    /// <summary>
    /// A missing result takes precedence: a payslip with no result and draft legal parameters shows
    /// only the first message.
    /// </summary>
    public string? WarningText =>
        _payslip is null ? null
        : _payslip.Result is null
            ? "Ce bulletin n'a pas pu être calculé : vérifiez le salaire, le contrat et les paramètres légaux du salarié, puis cliquez sur « Recalculer »."
        : _payslip.LegalParametersStatus == ParameterStatus.Draft
            ? "Les paramètres légaux utilisés par ce bulletin n'ont pas encore été validés par un expert (Paramétrage › Paramètres légaux)."
            : null;

    // ---------- Rubriques ----------

    public ObservableCollection<OvertimeRow> Overtime { get; } = [];
    public ObservableCollection<EarningLineRow> EarningLines { get; } = [];
    public ObservableCollection<FundLineRow> FundLines { get; } = [];

    /// <summary>Programme des primes proposées dans la liste.</summary>
    public ObservableCollection<EarningDto> EarningOptions { get; } = [];

    /// <summary>Programme des fonds proposés dans la liste.</summary>
    public ObservableCollection<FundDto> FundOptions { get; } = [];

    /// <summary>Résultat de calcul affiché dans le récapitulatif.</summary>
    public ObservableCollection<PayrollLine> ResultLines { get; } = [];

    /// <summary>Absences du salarié qui chevauchent la période (affichage seulement :
    /// la retenue est calculée automatiquement à partir de ces dates).</summary>
    public ObservableCollection<AbsenceItem> PeriodAbsences { get; } = [];

    /// <summary>Prêts du salarié (affichage seulement : les échéances sont retenues
    /// automatiquement à la validation du bulletin).</summary>
    public ObservableCollection<LoanItem> Loans { get; } = [];

    /// <summary>
    /// Each read of these properties creates a new command object.
    /// </summary>
    public ICommand AddOvertimeCommand => new RelayCommand(_ => Overtime.Add(new OvertimeRow()), _ => IsEditable);
    public ICommand RemoveOvertimeCommand => new RelayCommand(row => Overtime.Remove((OvertimeRow)row!), row => row is OvertimeRow && IsEditable);
    /// <summary>
    /// Earning and fund rows go through Watch so that choosing an item pre-fills its amount.
    /// Overtime rows are added without it.
    /// </summary>
    public ICommand AddEarningCommand => new RelayCommand(_ => EarningLines.Add(Watch(new EarningLineRow())), _ => IsEditable);
    public ICommand RemoveEarningCommand => new RelayCommand(row => EarningLines.Remove((EarningLineRow)row!), row => row is EarningLineRow && IsEditable);
    public ICommand AddFundCommand => new RelayCommand(_ => FundLines.Add(Watch(new FundLineRow())), _ => IsEditable);
    public ICommand RemoveFundCommand => new RelayCommand(row => FundLines.Remove((FundLineRow)row!), row => row is FundLineRow && IsEditable);

    public ICommand SaveCommand { get; }
    public ICommand CalculateCommand { get; }
    public ICommand ValidateCommand { get; }
    public ICommand BackCommand { get; }
    public ICommand PaidCommand { get; }
    public ICommand UnpaidCommand { get; }
    public ICommand DeleteCommand { get; }
    public ICommand PrintCommand { get; }
    public ICommand EmailCommand { get; }
    public ICommand CloseCommand { get; }
    public ICommand TerminationCommand { get; }

    // ---------- Saisie ----------

    /// <summary>Jours d'absence non rémunérés (congé sans solde, maladie sans salaire…).</summary>
    public decimal UnpaidDays { get => _unpaidDays; set => Set(ref _unpaidDays, value); }

    /// <summary>Jours travaillés les jours fériés, payés en plus.</summary>
    public decimal WorkedHolidays { get => _workedHolidays; set => Set(ref _workedHolidays, value); }

    /// <summary>Journées travaillées — base d'un salaire payé à la journée.</summary>
    public decimal DaysWorked { get => _daysWorked; set => Set(ref _daysWorked, value); }

    /// <summary>Heures travaillées — base d'un salaire payé horaire.</summary>
    public decimal HoursWorked { get => _hoursWorked; set => Set(ref _hoursWorked, value); }

    /// <summary>
    /// The pay mode comes from the current contract. An hourly contract with a weekly frequency
    /// gives IsHourlyPay true and IsDaysWorkedPay false, so worked time and unpaid days are both
    /// shown. A non-hourly weekly contract shows worked days and hides unpaid days.
    /// </summary>
    public bool IsHourlyPay => CurrentContract?.HourlyPay == true;
    public bool IsDaysWorkedPay => !IsHourlyPay && CurrentContract is { } contract && contract.Frequency != PaymentFrequency.Monthly;
    public bool ShowWorkedTime => IsHourlyPay || IsDaysWorkedPay;
    public bool ShowUnpaidDays => !IsDaysWorkedPay;

    public decimal Advance { get => _advance; set => Set(ref _advance, value); }

    // ---------- Informations du bulletin ----------

    public string EmployeeName => _payslip?.EmployeeName ?? string.Empty;
    public string EmployeeNumber => _payslip?.EmployeeNumber ?? string.Empty;

    /// <summary>
    /// Blank parts are skipped, so an employee with a job title but no department shows only the
    /// title, with no separator.
    /// </summary>
    public string JobText =>
        _employee is null ? string.Empty
        : string.Join(" · ", new[] { _employee.JobTitle, _employee.Department }.Where(v => !string.IsNullOrWhiteSpace(v)));

    /// <summary>
    /// A blank or missing value shows as a dash.
    /// </summary>
    public string NationalIdText => string.IsNullOrWhiteSpace(_employee?.NationalId) ? "—" : _employee!.NationalId;
    public string CnssText => string.IsNullOrWhiteSpace(_employee?.CnssNumber) ? "—" : _employee!.CnssNumber;

    public string ContractText
    {
        get
        {
            var contract = CurrentContract;
            return contract is null ? "—" : Texts.Label(contract.Type) + " · " + Texts.Label(contract.Frequency);
        }
    }

    public string HireText =>
        _employee is null ? "—" : $"{_employee.HireDate:dd/MM/yyyy} · {Seniority}";

    public string FamilyText
    {
        get
        {
            var family = CurrentFamily;
            return family is null ? "—" : $"{Texts.Label(family.MaritalStatus)} · {family.Dependants} personne(s) à charge";
        }
    }

    public string BaseSalaryText
    {
        get
        {
            var salary = CurrentSalary;
            return salary is null ? "—" : $"{salary.BaseSalary:N2} DH";
        }
    }

    /// <summary>
    /// The loaded period's label is preferred and capitalised. Before the context loads, the label
    /// stored on the payslip is used.
    /// </summary>
    public string PeriodText => _period is not null ? Capitalize(_period.Label) : _payslip?.PeriodLabel ?? string.Empty;

    public string PeriodDatesText =>
        _period is null ? string.Empty : $"du {_period.StartDate:dd/MM/yyyy} au {_period.EndDate:dd/MM/yyyy}";

    // ---------- Résultat ----------

    public string PaidDaysText => Result is null ? "—" : $"{Result.PaidDays:0.##} jour(s) payé(s)";

    /// <summary>
    /// All result texts below show a dash while the payslip has no calculated result.
    /// </summary>
    public PayrollResult? Result => _payslip?.Result;
    public string GrossText => Result is null ? "—" : $"{Result.GrossSalary:N2}";

    /// <summary>
    /// Adds the CNSS, AMO and fund employee shares. For example, 200 + 50 + 30 is shown as 280 with
    /// two decimals in the current culture.
    /// </summary>
    public string ContributionsText =>
        Result is null ? "—" : $"{Result.CnssEmployee + Result.AmoEmployee + Result.FundsEmployee:N2}";

    public string TaxableText => Result is null ? "—" : $"{Result.NetTaxable:N2}";
    public string IncomeTaxText => Result is null ? "—" : $"{Result.IncomeTax:N2}";
    public string EmployerText => Result is null ? "—" : $"{Result.EmployerContributions:N2}";

    public string NetText => Result is null ? "—" : $"{Result.NetSalary:N2} DH";

    public string AbsencesText =>
        PeriodAbsences.Count == 0
            ? "Aucune absence saisie sur la période."
            : $"{PeriodAbsences.Count} absence(s) sur la période ; les jours ouvrés des absences non payées sont retirés automatiquement du salaire.";

    public string LoanDeductionText
    {
        get
        {
            // L'avance saisie est une saisie libre ; un écart avec l'avance du moteur
            // correspond aux échéances de prêt retenues automatiquement.
            var loanTotal = Result is null ? 0 : Result.Advance - (_payslip?.Inputs.Advance ?? 0);
            // For example, an engine advance of 1 500 with 1 000 entered by hand gives 500 of loan
            // instalments. A zero or negative difference, or no result at all, shows the second
            // message.
            return loanTotal > 0
                ? $"Échéances retenues automatiquement sur ce bulletin : {loanTotal:N2} DH (enregistrées comme remboursées à la validation)."
                : "Aucune échéance de prêt retenue automatiquement sur ce bulletin.";
        }
    }

    /// <summary>Vrai lorsqu'un solde de tout compte a été saisi pour ce bulletin.</summary>
    public bool HasTermination => _termination is { } t && t.Notice + t.LeavePayout + t.Severance + t.Damages != 0;

    /// <summary>Solde de tout compte affiché sous le salaire net, tel qu'il apparaît
    /// sur le bulletin imprimé.</summary>
    public string TerminationText =>
        _termination is not { } t || !HasTermination
            ? string.Empty
            : $"Solde de tout compte : préavis {t.Notice:N2} · congés {t.LeavePayout:N2} · licenciement {t.Severance:N2} · dommages {t.Damages:N2}";

    /// <summary>
    /// Picks the contract with the latest start on or before the period end. With contracts
    /// starting in January and July and a period ending in March, the January contract is used. The
    /// result is null when no contract has started yet.
    /// </summary>
    private Contract? CurrentContract =>
        _employee?.Contracts.Where(c => _period is null || c.StartDate <= _period.EndDate).OrderBy(c => c.StartDate).LastOrDefault();

    private SalaryRevision? CurrentSalary =>
        _employee?.Salaries.Where(s => _period is null || s.EffectiveFrom <= _period.EndDate).OrderBy(s => s.EffectiveFrom).LastOrDefault();

    private FamilySituation? CurrentFamily =>
        _employee?.Families.Where(f => _period is null || f.EffectiveFrom <= _period.EndDate).OrderBy(f => f.EffectiveFrom).LastOrDefault();

    private string Seniority
    {
        get
        {
            if (_employee is null)
                return string.Empty;
            // Seniority is measured in fractional years up to the period end, or up to today when
            // no period is known. For example, 3.5 years gives 3 years and 6 months, and 0.25
            // years gives only "3 mois". Both parts are rounded down.
            var years = ServiceLength.Years(_employee.HireDate, _period?.EndDate ?? DateTime.Today);
            var whole = (int)Math.Floor(years);
            var months = (int)Math.Floor((years - whole) * 12);
            return whole != 0
                ? months != 0 ? $"{whole} an(s) {months} mois d'ancienneté" : $"{whole} an(s) d'ancienneté"
                : $"{months} mois d'ancienneté";
        }
    }

    /// <summary>Programme de la ligne de prime : choisir la prime pré-remplit son montant.</summary>
    private EarningLineRow Watch(EarningLineRow row)
    {
        // The handler reacts only to a change of EarningId. It pre-fills the amount only for a
        // fixed-amount earning, meaning no percentage or a zero percentage, with a positive
        // default. Percentage-based earnings and unknown ids leave the amount untouched.
        row.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(EarningLineRow.EarningId))
                return;
            var earning = EarningOptions.FirstOrDefault(o => o.Id == row.EarningId);
            if (earning is { PercentOfBase: null or 0, DefaultAmount: > 0 })
                row.Amount = earning.DefaultAmount;
        };
        return row;
    }

    /// <summary>Programme de ligne de fonds : choisir le fonds pré-remplit la part salariée.</summary>
    private FundLineRow Watch(FundLineRow row)
    {
        row.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(FundLineRow.FundId))
                return;
            var fund = FundOptions.FirstOrDefault(o => o.Id == row.FundId);
            if (fund is null)
                return;
            // The employee and employer shares are handled independently. Each is copied only when
            // its rate is zero and its fixed amount is positive.
            if (fund.EmployeeRate == 0 && fund.EmployeeAmount > 0)
                row.EmployeeAmount = fund.EmployeeAmount;
            if (fund.EmployerRate == 0 && fund.EmployerAmount > 0)
                row.EmployerAmount = fund.EmployerAmount;
        };
        return row;
    }

    /// <summary>
    /// Clears and refills the existing collection instead of replacing it, so bindings keep
    /// pointing at the same instance.
    /// </summary>
    private static void Fill<T>(ObservableCollection<T> target, IEnumerable<T> items)
    {
        target.Clear();
        foreach (var item in items)
            target.Add(item);
    }

    /// <summary>
    /// Uppercases only the first character, using invariant rules. An empty string is returned
    /// unchanged.
    /// </summary>
    private static string Capitalize(string text) => text.Length == 0 ? text : char.ToUpperInvariant(text[0]) + text[1..];

    // ---------- Données ----------

    private async Task LoadCatalogsAsync()
    {
        try
        {
            // The catalogs load one after the other. If loading earnings fails, funds are not
            // loaded either.
            Fill(EarningOptions, await _parameters.GetEarningsAsync());
            Fill(FundOptions, await _parameters.GetFundsAsync());
        }
        catch (Exception ex)
        {
            _notifications.Error("Les rubriques n'ont pas pu être chargées : " + ex.GetBaseException().Message, ScreenTitle);
        }
    }

    /// <summary>Charge le salarié du bulletin, sa période, ses absences et ses prêts.</summary>
    private async Task LoadContextAsync()
    {
        // The payslip is captured locally so that the lambdas below use the same id and period
        // even if _payslip changes during an await.
        var payslip = _payslip;
        if (payslip is null)
            return;
        try
        {
            var employee = await _employees.GetEmployeeAsync(payslip.EmployeeId);
            _employee = employee;
            // On retrouve la période du bulletin en parcourant les exercices.
            var exercices = await _exercices.GetExercicesAsync();
            // The periods are requested one exercise at a time until one contains the payslip's
            // period. If none matches, _period ends up null.
            foreach (var exercice in exercices)
            {
                var periods = await _exercices.GetPeriodsAsync(exercice.Id);
                _period = periods.FirstOrDefault(p => p.Id == payslip.PeriodId);
                if (_period is not null)
                    break;
            }

            var absences = await _absences.GetAbsencesAsync(payslip.EmployeeId);
            // Keeps absences that overlap the period: starting on or before its end and ending on
            // or after its start. For example, an absence from 28/01 to 03/02 is kept for a
            // February period.
            Fill(PeriodAbsences, absences
                .Where(a => _period is null || (a.StartDate <= _period.EndDate && a.EndDate >= _period.StartDate))
                .OrderBy(a => a.StartDate)
                .Select(a => new AbsenceItem(a)));

            var loans = await _loans.GetLoansAsync(payslip.EmployeeId);
            Fill(Loans, loans.Select(l => new LoanItem(l)));

            // An empty property name signals that every property changed, so all derived texts are
            // refreshed at once.
            OnPropertyChanged(string.Empty);
        }
        catch (Exception ex)
        {
            _notifications.Error("Les informations du salarié n'ont pas pu être chargées : " + ex.GetBaseException().Message, ScreenTitle);
        }
    }

    public async Task OpenAsync(Guid id)
    {
        try
        {
            // A missing payslip is turned into an exception and reported through the same
            // notification as a failed call.
            var payslip = await _payslips.GetPayslipAsync(id) ?? throw new InvalidOperationException("Le bulletin n'existe plus.");
            Load(payslip);
            await LoadContextAsync();
        }
        catch (Exception ex)
        {
            _notifications.Error("Le bulletin n'a pas pu être ouvert : " + ex.GetBaseException().Message, ScreenTitle);
        }
    }

    public void Load(PayslipDto payslip)
    {
        // The DTO is assigned before the input setters run, so any property read while
        // notifications are raised already sees the new payslip.
        _payslip = payslip;
        var inputs = payslip.Inputs;
        UnpaidDays = inputs.UnpaidDays;
        WorkedHolidays = inputs.WorkedHolidays;
        DaysWorked = inputs.DaysWorked;
        HoursWorked = inputs.HoursWorked;
        Advance = inputs.Advance;
        _termination = inputs.Termination;
        Fill(Overtime, inputs.Overtime.Select(o => new OvertimeRow { Rate = o.Rate, Hours = o.Hours }));
        // The object initializer sets EarningId before Watch attaches its handler, so the saved
        // amounts are not overwritten by the defaults.
        Fill(EarningLines, inputs.Earnings.Select(e => Watch(new EarningLineRow { EarningId = e.EarningId, Amount = e.Amount })));
        Fill(FundLines, inputs.Funds.Select(f => Watch(new FundLineRow
        {
            FundId = f.FundId,
            EmployeeAmount = f.EmployeeAmount,
            EmployerAmount = f.EmployerAmount
        })));
        // Without a result, the summary list is emptied.
        Fill(ResultLines, payslip.Result?.Lines ?? []);
        OnPropertyChanged(string.Empty);
        // Asks WPF to re-evaluate every command's CanExecute, because the status and editability
        // may have changed.
        CommandManager.InvalidateRequerySuggested();
    }

    // ---------- Actions ----------

    private PayslipInputs BuildInputs()
    {
        // Skips overtime rows with zero hours and earning or fund rows with no item selected. The
        // termination is sent only when its total is non-zero.
        var overtime = Overtime.Where(o => o.Hours != 0).Select(o => o.ToEntry()).ToList();
        var earnings = EarningLines.Where(e => e.EarningId != Guid.Empty).Select(e => e.ToEntry()).ToList();
        var funds = FundLines.Where(f => f.FundId != Guid.Empty).Select(f => f.ToEntry()).ToList();
        return new PayslipInputs(UnpaidDays, WorkedHolidays, DaysWorked, Advance, overtime, earnings, funds,
            HasTermination ? _termination : null, HoursWorked);
    }

    /// <summary>Recalcule, affiche le détail et enregistre l'état du calcul.</summary>
    private Task SaveAsync()
    {
        // Runs before BuildInputs reads the rows.
        PendingEdits.Commit();
        // Sends the loaded payslip's Etag with the inputs. With no payslip loaded, Id is
        // Guid.Empty.
        return RunAsync(() => _payslips.SaveAsync(Id, BuildInputs(), Etag), "Le bulletin n'a pas pu être enregistré");
    }

    /// <summary>Solde de tout compte : saisi dans un éditeur à part, puis le bulletin
    /// est recalculé.</summary>
    private async Task EditTerminationAsync()
    {
        if (_payslip is null)
            return;
        // Receives the base salary of the current salary revision, or 0 when there is none.
        var editor = new TerminationEditorViewModel(_parameters,
            _employee, _period, CurrentSalary?.BaseSalary ?? 0, _termination, IsEditable, _absences);
        // Nothing is saved when the editor is declined, when ShowTermination is null, or when the
        // payslip was opened read-only.
        if (ShowTermination?.Invoke(editor) != true || !IsEditable)
            return;
        // Replaces the termination and recalculates immediately through SaveAsync.
        _termination = editor.ToEntry();
        await SaveAsync();
    }

    private async Task ChangeStatusAsync(PayslipAction action)
    {
        // Only validation asks for confirmation. The other transitions go straight to the service.
        if (action == PayslipAction.Validate && Confirm?.Invoke(
                "Valider ce bulletin ? Il ne sera plus modifiable tant que vous ne le ramenez pas à « Calculé ».",
                ScreenTitle) != true)
            return;
        await RunAsync(() => _payslips.ChangeStatusAsync(Id, action, Etag), "Le statut du bulletin n'a pas pu être changé");
    }

    /// <summary>Confirmation demandée à l'utilisateur avant une action sensible.</summary>
    public Func<string, string, bool>? Confirm { get; set; }

    /// <summary>Ouvre l'éditeur du solde de tout compte : vrai lorsque la saisie
    /// est acceptée.</summary>
    public Func<TerminationEditorViewModel, bool>? ShowTermination { get; set; }

    /// <summary>Exécute une action, affiche le résultat puis notifie le module.</summary>
    private async Task RunAsync(Func<Task<PayslipDto>> action, string failure)
    {
        // The busy flag is set and the commands re-queried before the first await, so the buttons
        // are disabled for the whole call.
        _isBusy = true;
        CommandManager.InvalidateRequerySuggested();
        try
        {
            var saved = await action();
            // The returned payslip replaces the current one, then its context is reloaded.
            // LoadContextAsync reports its own errors, so Saved is still raised when only the
            // context fails to load.
            Load(saved);
            await LoadContextAsync();
            Saved?.Invoke(this, saved.Id);
        }
        catch (Exception ex)
        {
            _notifications.Error(failure + " : " + ex.GetBaseException().Message, ScreenTitle);
        }
        finally
        {
            // Always cleared, including after a failure, so the commands become usable again.
            _isBusy = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    private async Task DeleteAsync()
    {
        // With no confirmation callback, or a negative answer, nothing is deleted.
        if (Confirm?.Invoke("Supprimer ce bulletin ?", ScreenTitle) != true)
            return;
        _isBusy = true;
        try
        {
            await _payslips.DeleteAsync(Id);
            _notifications.Success("Bulletin supprimé.", ScreenTitle);
            // Raised only after the service call succeeds. The view model's own data is not
            // cleared here.
            Deleted?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            _notifications.Error("Le bulletin n'a pas pu être supprimé : " + ex.GetBaseException().Message, ScreenTitle);
        }
        finally
        {
            _isBusy = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>Aperçu papier du bulletin pour impression ou e-mail.</summary>
    private async Task PrintAsync(bool email = false)
    {
        // Without a loaded payslip, there is nothing to preview.
        if (_payslip is null)
            return;
        try
        {
            // Passes the loaded payslip as it stands, so entries not yet saved do not appear in
            // the preview.
            await PayslipPrinting.PreviewAsync(_prints, _employees, _payslips, _parameters, _payslip, email);
        }
        catch (Exception ex)
        {
            _notifications.Error("Le bulletin n'a pas pu être imprimé : " + ex.GetBaseException().Message, ScreenTitle);
        }
    }
}
