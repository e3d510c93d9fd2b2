/*
 * Runs a salary simulator: each input (amount, direction, month, contract, profile, hourly flag,
 * dependants, extra earning rows and chosen funds) starts a recalculation that is held back for a
 * short pause. The recalculation builds a SimulateSalaryQuery, sends it to the employee service
 * and publishes the returned SalarySimulationDto through formatted text properties and the Lines
 * collection. The constructor seeds the inputs from SalarySimulationSeed and starts loading
 * profiles, earnings and funds without awaiting them. A version counter shared by all Recalculate
 * calls lets only the newest one publish. Apply raises Applied so the host can read AppliedSalary,
 * and Print passes the current result to a print preview.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Smartmill.Sdk.Wpf.Utils;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Client.Wpf.Coordinators;
using QuadaNex.Client.Wpf.Models;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Printing;
using QuadaNex.Client.Wpf.ViewModels;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Simulateur salarial : recalcule en temps réel le net ou le brut, le coût employeur
/// et les retenues, indemnités et organismes choisis compris.
/// </summary>
public sealed class SalarySimulationViewModel : ObservableBase
{
    private readonly IEmployeeService _employees;
    private readonly IParametersService _parameters;
    private readonly SalarySimulationSeed _seed;
    private decimal _amount;
    private ContractType _contract;
    private Guid? _profileId;
    private bool _isHourly;
    private int _dependants;
    private SalarySimulationDto? _result;
    private string? _error;
    private bool _isCalculating;
    /// <summary>
    /// Raised by each Recalculate call, which keeps its own copy; a call may publish a result or
    /// clear IsCalculating only while its copy still equals this field.
    /// </summary>
    private int _version;
    private readonly IPrintCoordinator? _prints;
    private bool _isNetToGross = true;
    /// <summary>
    /// Starts on the first day of the current month; a null month blocks both calculation and
    /// printing.
    /// </summary>
    private DateTime? _month = new(DateTime.Today.Year, DateTime.Today.Month, 1);

    /// <summary>Les deux sens de calcul proposés.</summary>
    public IReadOnlyList<OptionItem<bool>> Modes { get; } =
    [
        new(true, "Du net au brut"),
        new(false, "Du brut au net")
    ];

    public ObservableCollection<ProfileDto> Profiles { get; } = [];
    public ObservableCollection<EarningDto> EarningOptions { get; } = [];
    public ObservableCollection<SimulationEarningRow> Earnings { get; } = [];
    public ObservableCollection<SimulationFundChoice> Funds { get; } = [];
    public ObservableCollection<PayrollLine> Lines { get; } = [];

    /// <summary>
    /// The print coordinator is optional; without it CanPrint is false and PrintCommand stays
    /// disabled.
    /// </summary>
    public SalarySimulationViewModel(IEmployeeService employees, IParametersService parameters,
        SalarySimulationSeed seed, IPrintCoordinator? prints = null)
    {
        _employees = employees;
        _parameters = parameters;
        _seed = seed;
        _prints = prints;
        PrintCommand = new RelayCommand(async _ => await PrintAsync(), _ => CanPrint);
        // Writing the backing fields directly sets the seed values without raising change
        // notifications or starting a calculation from inside the constructor.
        _contract = seed.Contract;
        _profileId = seed.ProfileId;
        _isHourly = seed.HourlyPay;
        _dependants = seed.Dependants;
        AddEarningCommand = new RelayCommand(_ => Earnings.Add(new SimulationEarningRow()));
        RemoveEarningCommand = new RelayCommand(
            row => Earnings.Remove((SimulationEarningRow)row!), row => row is SimulationEarningRow);
        // Enabled only when the seed allows applying and a result exists; Show and IsCalculating
        // call InvalidateRequerySuggested so WPF checks this again.
        ApplyCommand = new RelayCommand(_ => Applied?.Invoke(this, EventArgs.Empty), _ => CanApply && HasResult);
        // Subscribed before any row exists, so the handler sees every row that is added and hooks
        // its property changes.
        Earnings.CollectionChanged += OnRowsChanged;
        // Runs without being awaited; the lists fill after the constructor returns, and load
        // failures end up in Error instead of being thrown.
        _ = LoadOptionsAsync();
    }

    /// <summary>Signalée après « Appliquer au salaire » : l'hôte enregistre la fiche.</summary>
    public event EventHandler? Applied;

    public string Title => string.IsNullOrWhiteSpace(_seed.EmployeeName)
        ? "Simulation de salaire" : $"Simulation de salaire – {_seed.EmployeeName}";
    public bool CanApply => _seed.CanApply;

    public bool IsNetToGross
    {
        get => _isNetToGross;
        set
        {
            if (!Set(ref _isNetToGross, value)) return;
            OnPropertyChanged(nameof(IsGrossToNet));
            OnPropertyChanged(nameof(AmountLabel));
            // Le montant saisi est reconverti dans le nouveau sens.
            if (_result is { } r) Amount = value ? r.Result.NetBeforeRounding : r.BaseSalary;
            Recalculate();
        }
    }

    /// <summary>
    /// Inverse of IsNetToGross, so two radio buttons can each bind to a plain boolean.
    /// </summary>
    public bool IsGrossToNet { get => !IsNetToGross; set => IsNetToGross = !value; }

    public bool IsHourly
    {
        get => _isHourly;
        set
        {
            if (!Set(ref _isHourly, value)) return;
            OnPropertyChanged(nameof(AmountLabel));
            // BaseSalaryText depends on IsHourly because it appends " DH/h" in hourly mode.
            OnPropertyChanged(nameof(BaseSalaryText));
            Recalculate();
        }
    }

    public string AmountLabel => IsNetToGross
        ? "Net à payer souhaité (DH par mois)"
        : IsHourly ? "Taux horaire (DH par heure)" : "Salaire de base (DH par mois)";

    public decimal Amount
    {
        get => _amount;
        set { if (Set(ref _amount, value)) Recalculate(); }
    }

    public DateTime? Month
    {
        get => _month;
        set { if (Set(ref _month, value)) Recalculate(); }
    }

    public ContractType Contract
    {
        get => _contract;
        set { if (Set(ref _contract, value)) Recalculate(); }
    }

    public Guid? ProfileId
    {
        get => _profileId;
        set { if (!Set(ref _profileId, value)) return; Recalculate(); }
    }

    public int Dependants
    {
        get => _dependants;
        // Negative input is clamped, so -2 is stored as 0; if the value is already 0, Set returns
        // false and no recalculation starts.
        set { if (Set(ref _dependants, Math.Max(0, value))) Recalculate(); }
    }

    public IReadOnlyList<OptionItem<ContractType>> ContractTypes => Texts.ContractTypes;

    public ICommand AddEarningCommand { get; }
    public ICommand RemoveEarningCommand { get; }
    public ICommand ApplyCommand { get; }
    public ICommand PrintCommand { get; }
    public bool CanPrint => _prints is not null;

    /// <summary>Présentation de la simulation, indemnités comprises, dans l'aperçu d'impression.</summary>
    private async Task PrintAsync()
    {
        // Does nothing without a coordinator, a result or a month.
        if (_prints is null || _result is null || Month is not { } month) return;
        var names = EarningOptions.ToDictionary(e => e.Id, e => e.Label);
        // Rows with no earning chosen are left out, and an id missing from EarningOptions prints
        // under the label "Rubrique".
        var earnings = Earnings.Where(e => e.EarningId != Guid.Empty)
            .Select(e => (Code: names.GetValueOrDefault(e.EarningId, "Rubrique"), e.Amount)).ToList();
        await SimulationPrinting.PreviewAsync(_prints, _result, _seed.EmployeeName, month,
            IsNetToGross, Amount, Contract, Profiles.FirstOrDefault(p => p.Id == ProfileId)?.Name, Dependants, earnings, _prints.Currency);
    }

    public bool HasResult => _result is not null;
    /// <summary>
    /// With a base salary of 52.5 in hourly mode this shows "52.50 DH/h"; with no result it shows
    /// "—" and no suffix.
    /// </summary>
    public string BaseSalaryText => Money(_result?.BaseSalary) + (IsHourly && _result is not null ? " DH/h" : string.Empty);
    public string GrossText => Money(_result?.Result.GrossSalary);
    public string NetText => Money(_result?.Result.NetSalary);
    public string EmployerCostText => Money(_result?.EmployerCost);
    public string? Details => _result is null ? null
        : $"CNSS {_result.Result.CnssEmployee:N2} · AMO {_result.Result.AmoEmployee:N2} · IR {_result.Result.IncomeTax:N2} · " +
          $"Frais professionnels {_result.Result.ProfessionalExpenses:N2} · Net imposable {_result.Result.NetTaxable:N2}" +
          (_result.Result.Rounding != 0 ? $" · Arrondi {_result.Result.Rounding:N2}" : string.Empty);

    /// <summary>Salaire actuellement porté par la fiche, pour le rappeler dans la fenêtre.</summary>
    public string CurrentSalaryText => !CanApply ? string.Empty
        : _seed.CurrentSalary > 0 ? $"Salaire de base actuel sur la fiche : {_seed.CurrentSalary:N2} DH"
        : "Aucun salaire de base sur la fiche.";

    /// <summary>Rappelle à l'utilisateur si les paramètres légaux utilisés ne sont pas encore validés.</summary>
    public string? LegalText => _result is null ? null
        : _result.LegalParametersStatus != ParameterStatus.Validated
            ? $"Paramètres légaux « {_result.LegalParametersLabel} » pas encore validés par un expert-comptable : simulation indicative."
            : $"Paramètres légaux : {_result.LegalParametersLabel}.";

    public string? Error
    {
        get => _error;
        private set => Set(ref _error, value);
    }

    public bool IsCalculating
    {
        get => _isCalculating;
        private set
        {
            if (Set(ref _isCalculating, value)) CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>Mois et salaire retenus par l'application, disponibles après un calcul réussi.</summary>
    public (DateTime Month, decimal BaseSalary, string Note) AppliedSalary => (
        Month ?? new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1),
        _result?.BaseSalary ?? 0,
        $"Simulation : net {_result?.Result.NetSalary:N2}" +
        (Earnings.Count > 0 ? $" avec {Earnings.Count} indemnité(s)" : string.Empty));

    /// <summary>
    /// Formats a present value with two decimals in the current culture; null becomes an em dash.
    /// </summary>
    private static string Money(decimal? value) => value is { } amount ? $"{amount:N2}" : "—";

    private async Task LoadOptionsAsync()
    {
        try
        {
            foreach (var profile in await _parameters.GetProfilesAsync(CancellationToken.None))
                Profiles.Add(profile);
            // Fills the profile only when the seed gave none, taking the default profile, then the
            // first profile, and otherwise leaving it null; the property setter starts a
            // recalculation.
            ProfileId ??= Profiles.FirstOrDefault(p => p.IsDefault)?.Id ?? Profiles.FirstOrDefault()?.Id;
            // The loads run one after another, so a failure stops the later ones and leaves the
            // lists that were already filled.
            foreach (var earning in await _parameters.GetEarningsAsync(true, CancellationToken.None))
                EarningOptions.Add(earning);
            foreach (var fund in await _parameters.GetFundsAsync(true, CancellationToken.None))
            {
                var choice = new SimulationFundChoice(fund);
                // Selecting or changing any fund choice recalculates, so the chosen funds are
                // included in the next query.
                choice.PropertyChanged += (_, _) => Recalculate();
                Funds.Add(choice);
            }
        }
        catch (Exception ex)
        {
            Error = $"Les profils, indemnités et organismes n'ont pas pu être chargés : {ex.GetBaseException().Message}";
        }
    }

    // Une indemnité vide prend son montant barème.
    private void OnRowsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Handlers are attached to added rows and detached from removed ones, so a removed row no
        // longer triggers calculations.
        foreach (SimulationEarningRow row in e.NewItems ?? Array.Empty<object>())
            row.PropertyChanged += OnEarningChanged;
        foreach (SimulationEarningRow row in e.OldItems ?? Array.Empty<object>())
            row.PropertyChanged -= OnEarningChanged;
        Recalculate();
    }

    private void OnEarningChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Fills the default amount only when the earning id changed, the row amount is still 0 and
        // the option's default is positive. For example, a row at 0 that picks an earning whose
        // default is 300 becomes 300. Any further notifications from the row are folded into one
        // run by the pause in Recalculate.
        if (e.PropertyName == nameof(SimulationEarningRow.EarningId) && sender is SimulationEarningRow row
            && row.Amount == 0
            && EarningOptions.FirstOrDefault(o => o.Id == row.EarningId) is { DefaultAmount: > 0 } option)
        {
            row.Amount = option.DefaultAmount;
        }
        Recalculate();
    }

    /// <summary>Relance le calcul après une courte pause, en ignorant les réponses dépassées.</summary>
    private async void Recalculate()
    {
        // Typing "450" quickly raises the version three times, and only the call for the last
        // keystroke passes the check after the 300 ms delay.
        var version = ++_version;
        await Task.Delay(300);
        if (version != _version) return;
        // A zero or negative amount, or no month, clears the result and error without calling the
        // service.
        if (Amount <= 0 || Month is not { } month)
        {
            Show(null, null);
            return;
        }
        IsCalculating = true;
        try
        {
            // Frequency, regime and hire date come from the seed; only rows with an earning chosen
            // and only selected funds are sent.
            var query = new SimulateSalaryQuery(month, Amount, IsNetToGross, Contract,
                _seed.Frequency, _seed.Regime, ProfileId, Dependants, _seed.HireDate,
                [.. Earnings
                    .Where(e => e.EarningId != Guid.Empty).Select(e => new SimulatedEarning(e.EarningId, e.Amount))],
                [.. Funds.Where(f => f.IsSelected).Select(f => f.Fund.Id)],
                IsHourly);
            var result = await _employees.SimulateSalaryAsync(query);
            // Published only if no newer Recalculate started while the service call was running.
            if (version == _version) Show(result, null);
        }
        catch (Exception ex)
        {
            if (version == _version) Show(null, ex.GetBaseException().Message);
        }
        finally
        {
            // A call that has been overtaken leaves IsCalculating alone, because the newer call
            // now owns it.
            if (version == _version) IsCalculating = false;
        }
    }

    private void Show(SalarySimulationDto? result, string? error)
    {
        // Result and error are always replaced together, so a null result clears Lines and turns
        // every amount text into a dash.
        _result = result;
        Error = error;
        Lines.Clear();
        foreach (var line in result?.Result.Lines ?? Array.Empty<PayrollLine>()) Lines.Add(line);
        foreach (var property in new[] { nameof(HasResult), nameof(BaseSalaryText), nameof(GrossText), nameof(NetText),
            nameof(EmployerCostText), nameof(Details), nameof(LegalText) })
        {
            OnPropertyChanged(property);
        }
        // Lets WPF re-evaluate Apply, whose enabled state depends on HasResult.
        CommandManager.InvalidateRequerySuggested();
    }
}
