/*
 * Edits an employee's final settlement: notice, leave payout, severance and damages, with their
 * total shown live. The constructor takes the four amounts and reference salary from an existing
 * entry. On a first editable entry it instead starts an unawaited leave-balance lookup that fills
 * LeaveDays only if the field is still zero. CalculateAsync picks the legal parameter set and work
 * profile valid at the end date, then passes the inputs to TerminationCalculator and overwrites
 * all four amounts. ToEntry packages the amounts, and SaveCoreAsync does nothing itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;
using QuadaNex.Domain.ValueObjects;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Saisie du solde de tout compte (§J). Le calcul est un <b>guide</b> à partir des
/// paramètres légaux.
/// </summary>
public sealed class TerminationEditorViewModel : EditorViewModel
{
    private readonly IParametersService _parameters;
    private readonly EmployeeDto? _employee;
    private readonly PeriodDto? _period;
    /// <summary>
    /// Gates both commands and the initial leave-balance lookup.
    /// </summary>
    private readonly bool _isEditable;

    /// <summary>
    /// Until the user picks one, this holds the enum's default value.
    /// </summary>
    private TerminationReason _reason;
    private decimal _monthlySalary;
    private decimal _noticeMonths;
    private decimal _noticeDays;
    private decimal _leaveDays;
    private decimal _notice;
    private decimal _leavePayout;
    private decimal _severance;
    private decimal _damages;
    private string _calculationText = string.Empty;

    public TerminationEditorViewModel(IParametersService parameters, EmployeeDto? employee,
        PeriodDto? period, decimal monthlySalary, TerminationEntry? termination, bool isEditable,
        IAbsenceService? absences = null)
    {
        _parameters = parameters;
        _employee = employee;
        _period = period;
        _isEditable = isEditable;
        // A reference salary stored on an existing entry takes precedence over the salary passed
        // in, so reopening an entry shows the salary used before.
        _monthlySalary = termination?.ReferenceSalary ?? monthlySalary;
        // Only the four amounts are restored; notice months, notice days and leave days start at
        // zero.
        if (termination is not null)
        {
            _notice = termination.Notice;
            _leavePayout = termination.LeavePayout;
            _severance = termination.Severance;
            _damages = termination.Damages;
        }
        else if (isEditable && absences is not null && employee is not null && period is not null)
        {
            // Première saisie : pré-remplit les congés non pris depuis le vrai solde
            _ = LoadLeaveBalanceAsync(absences, employee, period);
        }

        // Disabled while another operation runs (IsIdle) and whenever the editor is read-only.
        CalculateCommand = new RelayCommand(async _ => await CalculateAsync(), _ => IsIdle && _isEditable);
        // The chained assignment goes through each setter, so TotalText is refreshed for every
        // amount that actually changes.
        ClearCommand = new RelayCommand(_ => { Notice = LeavePayout = Severance = Damages = 0m; }, _ => _isEditable);
    }

    public override string Title => "Solde de tout compte";
    public bool IsEditable => _isEditable;
    public string EmployeeText => _employee is null ? string.Empty
        : $"{_employee.FullName} · entré(e) le {_employee.HireDate:dd/MM/yyyy}";

    /// <summary>
    /// Computed against EndDate, which falls back to the period end or today when no termination
    /// date is set.
    /// </summary>
    public string SeniorityText => _employee is null ? string.Empty
        : $"Ancienneté au {EndDate:dd/MM/yyyy} : {Years:0.##} an(s)";

    public TerminationReason Reason
    {
        get => _reason;
        set => Set(ref _reason, value);
    }

    public decimal MonthlySalary
    {
        get => _monthlySalary;
        set => Set(ref _monthlySalary, value);
    }

    public decimal NoticeMonths
    {
        get => _noticeMonths;
        set => Set(ref _noticeMonths, value);
    }

    public decimal NoticeDays
    {
        get => _noticeDays;
        set => Set(ref _noticeDays, value);
    }

    public decimal LeaveDays
    {
        get => _leaveDays;
        set => Set(ref _leaveDays, value);
    }

    public decimal Notice
    {
        get => _notice;
        set
        {
            // Set reports whether the value changed, so the total is raised only on a real change;
            // the other three amounts follow the same pattern.
            if (Set(ref _notice, value)) OnPropertyChanged(nameof(TotalText));
        }
    }

    public decimal LeavePayout
    {
        get => _leavePayout;
        set
        {
            if (Set(ref _leavePayout, value)) OnPropertyChanged(nameof(TotalText));
        }
    }

    public decimal Severance
    {
        get => _severance;
        set
        {
            if (Set(ref _severance, value)) OnPropertyChanged(nameof(TotalText));
        }
    }

    public decimal Damages
    {
        get => _damages;
        set
        {
            if (Set(ref _damages, value)) OnPropertyChanged(nameof(TotalText));
        }
    }

    public string CalculationText
    {
        get => _calculationText;
        private set => Set(ref _calculationText, value);
    }

    /// <summary>
    /// Sums the four amounts, for example 5,000 + 1,200 + 8,000 + 0 gives "Total du solde : 14
    /// 200,00 DH" in a French culture.
    /// </summary>
    public string TotalText => $"Total du solde : {Notice + LeavePayout + Severance + Damages:N2} DH";

    /// <summary>Rappel du traitement fiscal et social des montants du solde.</summary>
    public string TaxNote => "Le préavis et les congés sont du salaire. L'indemnité de licenciement et les "
        + "dommages-intérêts sont exonérés jusqu'au minimum légal calculé sur le salaire de référence "
        + "ci-dessus ; au-delà, la part est imposable à l'IR (sans cotisations).";

    public IReadOnlyList<OptionItem<TerminationReason>> ReasonOptions { get; } =
    [
        new(TerminationReason.Dismissal, "Licenciement"),
        new(TerminationReason.DismissalForSeriousMisconduct, "Licenciement pour faute grave"),
        new(TerminationReason.UnfairDismissal, "Licenciement abusif (dommages-intérêts)"),
        new(TerminationReason.Resignation, "Démission"),
        new(TerminationReason.EndOfFixedTerm, "Fin de CDD"),
        new(TerminationReason.MutualAgreement, "Rupture d'un commun accord")
    ];

    public System.Windows.Input.ICommand CalculateCommand { get; }
    public System.Windows.Input.ICommand ClearCommand { get; }

    private async Task LoadLeaveBalanceAsync(IAbsenceService absences, EmployeeDto employee, PeriodDto period)
    {
        try
        {
            // Balances are fetched for the period's fiscal year and matched on employee id; any
            // failure leaves LeaveDays untouched.
            var balance = (await absences.GetLeaveBalancesAsync(period.ExerciceId))
                .FirstOrDefault(b => b.EmployeeId == employee.Id);
            // The zero check keeps a value the user typed before the lookup finished. Rounding
            // uses the decimal default, to even, so 12.345 becomes 12.34.
            if (balance is not null && balance.Balance > 0m && _leaveDays == 0m)
                LeaveDays = Math.Round(balance.Balance, 2);
        }
        catch
        {
        }
    }

    // ─────────────────────────────────────────────────────────── calcul

    private DateTime EndDate => _employee?.TerminationDate ?? _period?.EndDate ?? DateTime.Today;
    /// <summary>
    /// Seniority runs from the hire date to the termination date, else the period end, else today.
    /// </summary>
    private decimal Years => ServiceLength.Years(_employee?.HireDate, EndDate);

    /// <summary>La saisie à enregistrer dans l'écriture d'audit.</summary>
    public TerminationEntry ToEntry() => new(Notice, LeavePayout, Severance, Damages,
        MonthlySalary > 0m ? MonthlySalary : null);

    private async Task CalculateAsync()
    {
        try
        {
            // Takes the first set whose range covers EndDate, treating a missing ValidTo as
            // open-ended. If none matches, the exception lands in the catch and is shown in
            // CalculationText.
            var parameters = (await _parameters.GetLegalParametersAsync()).FirstOrDefault(
                    l => l.ValidFrom <= EndDate && (!l.ValidTo.HasValue || l.ValidTo.Value >= EndDate))
                ?? throw new InvalidOperationException("Aucun paramètre légal ne s'applique à cette date.");
            var profiles = await _parameters.GetProfilesAsync();
            // Le barème de la plage de travail en vigueur à la date du départ
            var contract = _employee?.Contracts
                .Where(c => c.StartDate <= EndDate)
                .OrderBy(c => c.StartDate)
                .LastOrDefault();
            // Profile fallback order: the contract's profile, then the default one, then any
            // profile at all.
            var profile = profiles.FirstOrDefault(p => p.Id == contract?.ProfileId)
                ?? profiles.FirstOrDefault(p => p.IsDefault)
                ?? profiles.FirstOrDefault();
            // Without any profile, 26 days per month and 7.34 hours per day are used.
            var daysPerMonth = profile?.DaysPerMonth ?? 26m;
            var hoursPerDay = profile?.HoursPerDay ?? 7.34m;
            var seniority = parameters.Content.Severance;
            // Severance applies only to dismissal and unfair dismissal; serious misconduct,
            // resignation, end of fixed term and mutual agreement all get zero.
            var lawful = Reason is TerminationReason.Dismissal or TerminationReason.UnfairDismissal;

            // These assignments replace any amounts typed by hand.
            Notice = TerminationCalculator.Notice(NoticeMonths, NoticeDays, MonthlySalary, daysPerMonth);
            LeavePayout = TerminationCalculator.LeavePayout(LeaveDays, MonthlySalary, daysPerMonth);
            Severance = lawful ? TerminationCalculator.Severance(Years, MonthlySalary, hoursPerDay, daysPerMonth, seniority) : 0m;
            // Damages are computed only for unfair dismissal; every other reason resets them to
            // zero.
            Damages = Reason == TerminationReason.UnfairDismissal ? TerminationCalculator.Damages(Years, MonthlySalary, seniority) : 0m;
            CalculationText = $"Calcul sur {Years:0.##} an(s) d'ancienneté, un salaire mensuel de {MonthlySalary:N2} DH, "
                + $"{daysPerMonth:0.##} jours par mois et {hoursPerDay:0.##} heures par jour "
                + $"(paramètres « {parameters.Label} »). Vérifiez le salaire de référence : la loi retient la moyenne "
                + "des derniers mois, primes comprises.";
        }
        catch (Exception ex)
        {
            // On failure the amounts keep whatever values were already assigned, and only the
            // explanation changes.
            CalculationText = "Le calcul n'a pas pu être fait : " + ex.GetBaseException().Message;
        }
    }

    // ─────────────────────────────────────────────────────────── validation

    protected override string? Validate() =>
        Notice < 0 || LeavePayout < 0 || Severance < 0 || Damages < 0
            ? "Les montants ne peuvent pas être négatifs." : null;

    /// <summary>
    /// Nothing is persisted here; the amounts are carried by the entry built with ToEntry.
    /// </summary>
    protected override Task SaveCoreAsync() => Task.CompletedTask;
}
