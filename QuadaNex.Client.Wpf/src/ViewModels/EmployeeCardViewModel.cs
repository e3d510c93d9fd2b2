/*
 * Holds the editable state of one employee card for a WPF view. It covers identity and address
 * fields, bank details, CIMR affiliation, an opening leave balance, and dated rows for contracts,
 * salaries, family situation, identifiers and tags. Load copies an EmployeeDto into the fields and
 * collections. SaveAsync turns them back into a SaveEmployeeCommand through BuildCommand, then
 * reloads from the service's reply so that _id and _etag follow the server. The constructor starts
 * the profile and catalogue loads without awaiting them, so they may finish before or after Load
 * or StartNew; Sync, KeepStoredChoices and ApplyDefaultProfile keep either order consistent. The
 * view supplies the Confirm, AskTermination, ShowSimulation and ShowLoans delegates, and _isBusy,
 * changed through SetBusy, disables the long-running commands while one is in progress.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Application.Security;
using QuadaNex.Client.Wpf.Coordinators;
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
/// La fiche d'un salarié : ses coordonnées, ses contrats, ses salaires et sa situation de famille.
/// </summary>
public sealed partial class EmployeeCardViewModel : ObservableBase, ICardViewModel
{
    private readonly IEmployeeService _employees;
    /// <summary>
    /// Supplies the rights checks. Modify is read once in the constructor, while Delete and Payroll
    /// Read are checked again every time a command's CanExecute runs.
    /// </summary>
    private readonly ClientAccess _access;
    private readonly ILoanService _loans;
    private readonly IPrintCoordinator _prints;
    private readonly IExerciceService _exercices;
    private readonly IPayslipService _payslips;
    private readonly IParametersService _parameters;
    private readonly INotificationService _notifications;

    /// <summary>
    /// Null while the card describes an employee not yet saved. Only Load sets it, and it drives
    /// the titles, the badge and which commands are enabled.
    /// </summary>
    private Guid? _id;
    /// <summary>
    /// The concurrency tag of the last loaded version, sent back by BuildCommand. Load after a save
    /// or termination replaces it, so the next save carries the fresh tag.
    /// </summary>
    private string? _etag;
    /// <summary>
    /// Only SetBusy writes it, which also requeries commands. CanExecute lambdas read the field
    /// directly, so a plain assignment would not refresh the buttons.
    /// </summary>
    private bool _isBusy;

    public EmployeeCardViewModel(IEmployeeService employees, IParametersService parameters,
        INotificationService notifications, ClientAccess access, ILoanService loans, IPrintCoordinator prints, IExerciceService exercices, IPayslipService payslips)
    {
        _employees = employees;
        _parameters = parameters;
        _notifications = notifications;
        _access = access;
        _loans = loans;
        _prints = prints;
        _exercices = exercices;
        _payslips = payslips;

        // Captured once, so a rights change after the card opens does not affect Save or
        // Terminate, unlike Delete and Loans, which query _access on each check.
        var canModify = _access.Can(SecurityModule.Employees, AccessRight.Modify);
        // The returned task is discarded; SaveAsync catches every exception itself and reports it,
        // so nothing escapes the command. Save is also allowed on a new card.
        SaveCommand = new RelayCommand(_ => _ = SaveAsync(), _ => canModify && !_isBusy);
        DeleteCommand = new RelayCommand(_ => _ = DeleteAsync(), _ => _id is not null
                                                                      && _access.Can(SecurityModule.Employees, AccessRight.Delete) && !_isBusy);
        // Termination needs a saved employee with no termination date yet, plus the Modify right
        // captured above.
        TerminateCommand = new RelayCommand(_ => _ = TerminateAsync(), _ => canModify && _id is not null
                                                                                       && IsActive && !_isBusy);
        // Close has no condition, so it stays available while an operation is busy.
        CloseCommand = new RelayCommand(_ => CloseRequested?.Invoke(this, EventArgs.Empty));
        SimulateCommand = new RelayCommand(_ => Simulate(), _ => !_isBusy);
        // Unlike the other commands, opening loans does not depend on _isBusy, only on a saved id
        // and the Payroll read right.
        LoansCommand = new RelayCommand(_ => OpenLoans(), _ => _id is not null
                                                              && _access.Can(SecurityModule.Payroll, AccessRight.Read));
        // Both certificate commands go through PrintCertificateAsync, which fetches the employee
        // again; the lambda only chooses which preview to produce from that fetched record.
        WorkCertificateCommand = new RelayCommand(_ => _ = PrintCertificateAsync(
                                                  employee => CertificatePrinting.PreviewWorkAsync(_prints, employee)), _ => _id is not null && !_isBusy);
        SalaryCertificateCommand = new RelayCommand(_ => _ = PrintCertificateAsync(
                                                              employee => CertificatePrinting.PreviewSalaryAsync(_prints, employee, _exercices, _payslips, _employees)),
                                                    _ => _id is not null && !_isBusy);

        // ContractBadge is computed from the contract rows, so adding, removing or replacing a row
        // raises it. Editing a field inside an existing row does not raise CollectionChanged.
        Contracts.CollectionChanged += (_, _) => OnPropertyChanged(nameof(ContractBadge));
        // Neither task is awaited. Both end in ApplyDefaultProfile or Sync, which cope with Load
        // or StartNew having already filled the form.
        _ = LoadProfilesAsync();
        _ = LoadCataloguesAsync();
    }

    /// <summary>
    /// Carries the employee's id. It is raised after a successful save and after a termination,
    /// once the form has been reloaded.
    /// </summary>
    public event EventHandler<Guid>? Saved;

    public event EventHandler? CloseRequested;
    public event EventHandler? Deleted;

    /// <summary>
    /// Built from Number and LastName, while Title uses FullName. OnTitleChanged raises all of them
    /// whenever number or names change.
    /// </summary>
    public string TabTitle => _id is null ? "Nouveau salarié" : $"{Number} {LastName}";

    public string Caption => "Salariés";

    /// <summary>Confirmation déléguée à la vue.</summary>
    public Func<string, string, bool>? Confirm { get; set; }

    /// <summary>
    /// La date et le motif de la sortie, saisis à la main — <c>null</c> à l'abandon.
    /// </summary>
    public Func<(DateTime Date, string Reason)?>? AskTermination { get; set; }

    /// <summary>Ouvre la simulation déléguée à la vue, pour ce salarié brouillon ou enregistré.</summary>
    public Func<SalarySimulationViewModel, bool>? ShowSimulation { get; set; }

    /// <summary>Les prêts du salarié, remis à la fenêtre pour s'ouvrir dans un onglet.</summary>
    public Action<LoanListViewModel, string>? ShowLoans { get; set; }

    public string Title => _id is null ? "Nouveau salarié" : FullName;

    /// <summary>
    /// Trim drops the separator when one part is empty, so an empty first name gives just the last
    /// name.
    /// </summary>
    public string FullName => $"{LastName} {FirstName}".Trim();

    /// <summary>
    /// Only TerminationDate decides activity; the Situation value plays no part here.
    /// </summary>
    public bool IsActive => TerminationDate is null;
    public bool CanTerminate => IsExisting && IsActive;

    public string NumberBadge => _id is null ? "Nouveau" : Number;
    public string ContractBadge => CurrentContract is { } c ? Texts.Label(c.Type) : string.Empty;

    public string SeniorityText
    {
        get
        {
            // With no hire date the text is empty. The end point is the termination date when set,
            // otherwise today.
            if (HireDate is not { } from) return string.Empty;
            // The year count from ServiceLength.Years becomes whole months by rounding: 2.5 years
            // gives 30 months, split below into 2 years and 6 months.
            var months = (int)Math.Round(ServiceLength.Years(from, TerminationDate ?? DateTime.Today) * 12);
            var years = months / 12;
            var rest = months % 12;
            // Under a year only months show, including "0 mois"; a whole number of years omits the
            // months part.
            var text = years == 0 ? $"{rest} mois"
                : rest == 0 ? $"{years} an(s)" : $"{years} an(s) {rest} mois";
            return $"Entré(e) le {from:dd/MM/yyyy} · {text} d'ancienneté";
        }
    }

    /// <summary>Le contrat en vigueur, ou à défaut celui qui a démarré le plus récemment.</summary>
    private ContractRow? CurrentContract =>
        Contracts.Where(c => c.StartDate <= DateTime.Today).OrderBy(c => c.StartDate).LastOrDefault()
        ?? Contracts.OrderBy(c => c.StartDate).LastOrDefault();

    public ICommand SaveCommand { get; }
    public ICommand DeleteCommand { get; }
    public ICommand TerminateCommand { get; }
    public ICommand CloseCommand { get; }

    public ICommand SimulateCommand { get; }
    public ICommand LoansCommand { get; }
    public ICommand WorkCertificateCommand { get; }

    public ICommand SalaryCertificateCommand { get; }

    /// <summary>
    /// Ouvre la simulation du salarié : l'employeur ajuste le salaire pour un coût estimé, avant
    /// de l'appliquer à la fiche.
    /// </summary>
    private void Simulate()
    {
        // Each of the three rows is chosen the same way: the latest one already in force today,
        // otherwise the latest one overall. Rows with no date fail the comparison and sort first,
        // so they are picked only when no dated row exists.
        var contract = CurrentContract;
        var family = Families.Where(f => f.EffectiveFrom <= DateTime.Today)
                         .OrderBy(f => f.EffectiveFrom).LastOrDefault()
                     ?? Families.OrderBy(f => f.EffectiveFrom).LastOrDefault();
        var salary = Salaries.Where(s => s.EffectiveFrom <= DateTime.Today)
                         .OrderBy(s => s.EffectiveFrom).LastOrDefault()
                     ?? Salaries.OrderBy(s => s.EffectiveFrom).LastOrDefault();
        // Every value has a fallback so a blank new card can still be simulated: a permanent
        // monthly contract, zero dependants, a base salary of 0 and a generic name.
        var seed = new SalarySimulationSeed(
            FullName.Length > 0 ? FullName : "nouveau salarié",
            contract?.Type ?? ContractType.Permanent,
            contract?.Frequency ?? PaymentFrequency.Monthly,
            contract?.Regime,
            contract?.ProfileId == Guid.Empty ? null : contract?.ProfileId,
            family?.Dependants ?? 0,
            HireDate,
            salary?.BaseSalary ?? 0,
            CanApply: true,
            HourlyPay: contract?.HourlyPay ?? false);

        // The simulation gets the same services as the card, including the print coordinator.
        var simulation = new SalarySimulationViewModel(_employees, _parameters, seed, _prints);
        // Only a true result applies a salary. False, or no ShowSimulation delegate at all, leaves
        // Salaries untouched.
        if (ShowSimulation?.Invoke(simulation) is not true)
        {
            return;
        }

        var (effectiveFrom, basePay, reason) = simulation.AppliedSalary;
        // Rows are matched on the calendar day only. A revision on the same day is replaced and
        // keeps its Id; otherwise a new row with an empty Id is added.
        var existing = Salaries.FirstOrDefault(s => s.EffectiveFrom?.Date == effectiveFrom.Date);
        var revision = new SalaryRow
        {
            Id = existing?.Id ?? Guid.Empty,
            EffectiveFrom = effectiveFrom,
            BaseSalary = basePay,
            Reason = reason,
        };
        if (existing is null)
        {
            Salaries.Add(revision);
        }
        else
        {
            // Assigning by index replaces the row at its current position with a single collection
            // notification.
            Salaries[Salaries.IndexOf(existing)] = revision;
        }

        // The change lives only in the form until the card is saved, which is what the message
        // tells the user.
        _notifications.Information(
            $"Salaire de base de {basePay:N2} DH ajouté à partir du {effectiveFrom:d} : enregistrez la fiche pour le garder.",
            Title);
    }

    private void OpenLoans()
    {
        if (_id is not { } id)
        {
            return;
        }

        // The loan list receives the saved id; the window decides how to host it, using the given
        // tab title.
        ShowLoans?.Invoke(new LoanListViewModel(_loans, _employees, _notifications, _access, id),
            $"Prêts et avances – {FullName}");
    }

    /// <summary>
    /// Charge la fiche du salarié — avec son salaire, propre à l'attestation — puis la remet à
    /// l'éditeur qui l'imprime.
    /// </summary>
    private async Task PrintCertificateAsync(Func<EmployeeDto, Task> print)
    {
        if (_id is not { } id)
        {
            return;
        }

        try
        {
            // Reads the stored employee rather than the form, so unsaved edits do not reach the
            // certificate. A null reply becomes an exception, handled by the catch below.
            var employee = await _employees.GetEmployeeAsync(id)
                ?? throw new InvalidOperationException("Le salarié n'existe plus.");
            await print(employee);
        }
        catch (Exception ex)
        {
            // GetBaseException surfaces the innermost message. Errors end here because the command
            // discards the task.
            _notifications.Error($"L'attestation n'a pas pu être préparée : {ex.GetBaseException().Message}", Title);
        }
    }

    /// <summary>Une nouvelle fiche démarre avec un contrat et un salaire d'office.</summary>
    public void StartNew()
    {
        // Seeds one contract, salary and family row dated today. ApplyDefaultProfile fills the
        // contract's profile now if profiles are loaded; otherwise LoadProfilesAsync fills it when
        // they arrive.
        var today = DateTime.Today;
        Contracts.Add(new ContractRow { StartDate = today });
        Salaries.Add(new SalaryRow { EffectiveFrom = today });
        Families.Add(new FamilyRow { EffectiveFrom = today });
        HireDate = today;
        ApplyDefaultProfile();
    }

    public IReadOnlyList<OptionItem<Sex>> SexOptions => Texts.Sexes;
    public IReadOnlyList<OptionItem<EmployeeSituation>> SituationOptions => Texts.Situations;

    private string _number = string.Empty;

    public string Number
    {
        get => _number;
        set
        {
            // Null becomes an empty string. The title notifications are raised only when Set
            // reports that the value actually changed.
            if (Set(ref _number, value ?? string.Empty))
            {
                OnTitleChanged();
            }
        }
    }

    private string _firstName = string.Empty;

    public string FirstName
    {
        get => _firstName;
        set
        {
            if (Set(ref _firstName, value ?? string.Empty))
            {
                OnTitleChanged();
            }
        }
    }

    private string _lastName = string.Empty;

    public string LastName
    {
        get => _lastName;
        set
        {
            if (Set(ref _lastName, value ?? string.Empty))
            {
                OnTitleChanged();
            }
        }
    }

    private DateTime? _birthDate;

    public DateTime? BirthDate
    {
        get => _birthDate;
        set => Set(ref _birthDate, value);
    }

    private Sex? _sex;

    public Sex? Sex
    {
        get => _sex;
        set => Set(ref _sex, value);
    }

    /// <summary>
    /// A new card starts with this nationality. Load replaces it with the stored value, or with an
    /// empty string when none is stored.
    /// </summary>
    private string _nationality = "Marocaine";

    public string Nationality
    {
        get => _nationality;
        set => Set(ref _nationality, value ?? string.Empty);
    }

    private string _nationalId = string.Empty;

    public string NationalId
    {
        get => _nationalId;
        set => Set(ref _nationalId, value ?? string.Empty);
    }

    private string _cnssNumber = string.Empty;

    public string CnssNumber
    {
        get => _cnssNumber;
        set => Set(ref _cnssNumber, value ?? string.Empty);
    }

    private string _pprNumber = string.Empty;

    public string PprNumber
    {
        get => _pprNumber;
        set => Set(ref _pprNumber, value ?? string.Empty);
    }

    private string _taxId = string.Empty;

    public string TaxId
    {
        get => _taxId;
        set => Set(ref _taxId, value ?? string.Empty);
    }

    private string _phone = string.Empty;

    public string Phone
    {
        get => _phone;
        set => Set(ref _phone, value ?? string.Empty);
    }

    private string _email = string.Empty;

    public string Email
    {
        get => _email;
        set => Set(ref _email, value ?? string.Empty);
    }

    private string _department = string.Empty;

    public string Department
    {
        get => _department;
        set => Set(ref _department, value ?? string.Empty);
    }

    private string _jobTitle = string.Empty;

    public string JobTitle
    {
        get => _jobTitle;
        set => Set(ref _jobTitle, value ?? string.Empty);
    }

    private string _addressLine = string.Empty;

    public string AddressLine
    {
        get => _addressLine;
        set => Set(ref _addressLine, value ?? string.Empty);
    }

    private string _zipCode = string.Empty;

    public string ZipCode
    {
        get => _zipCode;
        set => Set(ref _zipCode, value ?? string.Empty);
    }

    private string _city = string.Empty;

    public string City
    {
        get => _city;
        set
        {
            // Nothing happens when the city is unchanged; otherwise the municipality list is
            // rebuilt for the new city.
            if (!Set(ref _city, value ?? string.Empty))
            {
                return;
            }

            // The guard on _allMunicipalities keeps the stored municipality while the catalogue
            // has not arrived. Without it, Load setting City before the catalogue loads would
            // clear the MunicipalityId read from the record.
            RebuildMunicipalities();
            // Une commune d'une autre ville que celle saisie n'a plus de sens.
            if (MunicipalityId is { } chosen && _allMunicipalities.Count > 0
                && Municipalities.All(x => x.Id != chosen))
            {
                MunicipalityId = null;
            }
        }
    }

    private Guid? _municipalityId;

    /// <summary>La commune sélectionnée parmi celles de la ville.</summary>
    public Guid? MunicipalityId
    {
        get => _municipalityId;
        set => Set(ref _municipalityId, value);
    }

    /// <summary>Les communes de toutes les villes, avant filtrage par la ville saisie.</summary>
    private IReadOnlyList<ReferenceItemDto> _allMunicipalities = [];

    /// <summary>Les villes du catalogue, pour retrouver les communes de la ville saisie.</summary>
    private IReadOnlyList<ReferenceItemDto> _allCities = [];

    private string _bankName = string.Empty;

    public string BankName
    {
        get => _bankName;
        set => Set(ref _bankName, value ?? string.Empty);
    }

    /// <summary>
    /// Transfer is the default. BuildCommand sends bank details only while this stays Transfer.
    /// </summary>
    private PaymentMethod _paymentMethod = PaymentMethod.Transfer;

    public PaymentMethod PaymentMethod
    {
        get => _paymentMethod;
        set
        {
            if (Set(ref _paymentMethod, value))
            {
                // IsTransfer is derived, so it must be raised by hand for bindings that show or
                // hide the bank fields.
                OnPropertyChanged(nameof(IsTransfer));
            }
        }
    }

    public bool IsTransfer => PaymentMethod == PaymentMethod.Transfer;

    public IReadOnlyList<OptionItem<PaymentMethod>> PaymentMethods => Texts.PaymentMethods;

    private string _accountNumber = string.Empty;

    public string AccountNumber
    {
        get => _accountNumber;
        set => Set(ref _accountNumber, value ?? string.Empty);
    }

    /// <summary>
    /// Defaults to today, so a new card shows a seniority right away.
    /// </summary>
    private DateTime? _hireDate = DateTime.Today;

    public DateTime? HireDate
    {
        get => _hireDate;
        set
        {
            if (Set(ref _hireDate, value))
            {
                OnPropertyChanged(nameof(SeniorityText));
            }
        }
    }

    private EmployeeSituation _situation = EmployeeSituation.Working;

    public EmployeeSituation Situation
    {
        get => _situation;
        set => Set(ref _situation, value);
    }

    private DateTime? _terminationDate;

    /// <summary>
    /// La date de sortie du salarié. Elle se pose par la déclaration de sortie, jamais en tapant
    /// la date dans la fiche.
    /// </summary>
    public DateTime? TerminationDate
    {
        get => _terminationDate;
        // The setter is private and only Load calls it, with the value returned by the service
        // after a load, save or termination.
        private set
        {
            if (!Set(ref _terminationDate, value))
            {
                return;
            }

            // Every property derived from the termination date is raised here, since none of them
            // store their own state.
            OnPropertyChanged(nameof(IsActive));
            OnPropertyChanged(nameof(IsTerminated));
            OnPropertyChanged(nameof(CanTerminate));
            OnPropertyChanged(nameof(TerminationText));
            OnPropertyChanged(nameof(SeniorityText));
        }
    }

    /// <summary>Le libellé de la sortie pour la fiche — vide tant que le salarié est en poste.</summary>
    public string? TerminationText => TerminationDate is { } date ? $"Sorti le {date:d}" : null;

    public ObservableCollection<ContractRow> Contracts { get; } = [];
    public ObservableCollection<SalaryRow> Salaries { get; } = [];
    public ObservableCollection<FamilyRow> Families { get; } = [];

    public ObservableCollection<IdentifierRow> Identifiers { get; } = [];

    /// <summary>Les libellés d'identifiants suggérés dans la grille des identifiants.</summary>
    public IReadOnlyList<string> IdentifierSuggestions => IdentifierRow.Suggestions;

    /// <summary>
    /// Built once on first read. Rate 0 gets its own label; other rates use French formatting with
    /// up to two decimals, so 6 shows as "6 %" and 6.5 as "6,5 %".
    /// </summary>
    private IReadOnlyList<OptionItem<decimal>>? _cimrRateOptions;

    /// <summary>Les taux de cotisation CIMR autorisés.</summary>
    public IReadOnlyList<OptionItem<decimal>> CimrRateOptions =>
        _cimrRateOptions ??= CimrAffiliation.AllowedRates.Select(r => new OptionItem<decimal>(r,
            r == 0 ? "0 % (déclaration forfaitaire)" : $"{r.ToString("0.##", CultureInfo.GetCultureInfo("fr-FR"))} %")).ToList();

    /// <summary>
    /// Load writes this field directly, bypassing the setter. That keeps a stored record from
    /// getting its affiliation date filled from the hire date; the final notification in Load then
    /// refreshes the checkbox.
    /// </summary>
    private bool _isCimr;

    public bool IsCimrAffiliate
    {
        get => _isCimr;
        set
        {
            // Ticking fills an empty affiliation date from the hire date and leaves any existing
            // date alone. Unticking keeps the CIMR fields, but BuildCommand then sends no
            // affiliation.
            if (Set(ref _isCimr, value) && value)
            {
                CimrAffiliationDate ??= HireDate;
            }
        }
    }

    /// <summary>Les étiquettes — les services, les postes ou ce qui compte — dont le salarié est marqué.</summary>
    public ObservableCollection<TagChoice> Tags { get; } = [];

    private string _newTagText = string.Empty;

    public string NewTagText
    {
        get => _newTagText;
        set => Set(ref _newTagText, value ?? string.Empty);
    }

    /// <summary>
    /// Enabled only while the typed label contains something other than white space.
    /// </summary>
    public ICommand AddTagCommand => new RelayCommand(
        _ => _ = AddTagAsync(),
        _ => !string.IsNullOrWhiteSpace(NewTagText));

    /// <summary>Les étiquettes cochées — ce que la fiche enregistre.</summary>
    private IReadOnlyList<string> SelectedTags =>
        Tags.Where(t => t.IsSelected).Select(t => t.Label).ToList();

    /// <summary>
    /// Affiche le catalogue des étiquettes connues et celles de la fiche cochées. Une étiquette
    /// portée par le salarié mais absente du catalogue y entre plutôt que de disparaître de la fiche.
    /// </summary>
    private void ShowTags(IEnumerable<string> offered, IEnumerable<string> ticked)
    {
        // The ticked labels are materialised once because they are read for every tag.
        var checkedLabels = ticked.ToList();
        // Labels are compared ignoring case in the current culture. With "Cadre" already shown, an
        // offered "cadre" is not added again, while "Nuit" is added unticked.
        foreach (var label in offered.Concat(checkedLabels))
        {
            if (Tags.All(t => !string.Equals(t.Label, label, StringComparison.CurrentCultureIgnoreCase)))
            {
                Tags.Add(new TagChoice(label, isSelected: false));
            }
        }

        // Every tag's state is rewritten from the ticked list, so a tag not in it becomes
        // unticked. Load passes an empty offered list, so only the record's own tags are added and
        // the selection is reset.
        foreach (var tag in Tags)
        {
            tag.IsSelected = checkedLabels.Any(k => string.Equals(k, tag.Label, StringComparison.CurrentCultureIgnoreCase));
        }
    }

    /// <summary>Coche une étiquette, la crée au catalogue si elle y est inconnue, et vide la saisie.</summary>
    private async Task AddTagAsync()
    {
        // The input is cleared before any await, which also disables the command until something
        // new is typed.
        var label = NewTagText.Trim();
        NewTagText = string.Empty;

        // A label already shown, ignoring case, is simply ticked, without writing anything to the
        // catalogue.
        var known = Tags.FirstOrDefault(t => string.Equals(t.Label, label, StringComparison.CurrentCultureIgnoreCase));
        if (known is not null)
        {
            known.IsSelected = true;
            return;
        }

        try
        {
            // Asks the parameters service to save a Tag reference item carrying only the label.
            await _parameters.SaveReferenceItemAsync(new SaveReferenceItemCommand(
                Id: null, Kind: ReferenceKind.Tag, Code: null, Label: label, ParentId: null));
        }
        catch (AccessDeniedException)
        {
            // Sans accès aux paramètres, l'étiquette reste propre à cette fiche.
        }
        catch (Exception ex)
        {
            _notifications.Warning($"L'étiquette n'a pas pu être ajoutée au catalogue : {ex.GetBaseException().Message}",
                Title);
        }

        // Added ticked whatever the catalogue call did, so the card keeps the tag even when saving
        // it to the catalogue was refused or failed.
        Tags.Add(new TagChoice(label, isSelected: true));
    }

    private string _cimrMemberNumber = string.Empty;

    public string CimrMemberNumber
    {
        get => _cimrMemberNumber;
        set => Set(ref _cimrMemberNumber, value ?? string.Empty);
    }

    private int _cimrCategory;

    public int CimrCategory
    {
        get => _cimrCategory;
        set => Set(ref _cimrCategory, value);
    }

    /// <summary>
    /// Same default rate that Load uses when the record has no CIMR data.
    /// </summary>
    private decimal _cimrRate = 6;

    public decimal CimrRate
    {
        get => _cimrRate;
        set => Set(ref _cimrRate, value);
    }

    private DateTime? _cimrAffiliationDate;

    public DateTime? CimrAffiliationDate
    {
        get => _cimrAffiliationDate;
        set => Set(ref _cimrAffiliationDate, value);
    }

    private bool _cimrSplit;

    public bool CimrSplit
    {
        get => _cimrSplit;
        set => Set(ref _cimrSplit, value);
    }

    /// <summary>
    /// Null means no opening balance is sent. A value here requires LeaveOpeningDate, or
    /// BuildCommand throws.
    /// </summary>
    private decimal? _leaveOpeningDays;

    public decimal? LeaveOpeningDays
    {
        get => _leaveOpeningDays;
        set => Set(ref _leaveOpeningDays, value);
    }

    private DateTime? _leaveOpeningDate;

    public DateTime? LeaveOpeningDate
    {
        get => _leaveOpeningDate;
        set => Set(ref _leaveOpeningDate, value);
    }

    public ObservableCollection<ProfileDto> Profiles { get; } = [];

    /// <summary>
    /// Each list starts with an empty entry so a blank choice exists; Sync keeps it first through
    /// Prepend.
    /// </summary>
    public ObservableCollection<string> Departments { get; } = [string.Empty];
    public ObservableCollection<string> JobTitles { get; } = [string.Empty];
    public ObservableCollection<string> Cities { get; } = [string.Empty];
    public ObservableCollection<string> Banks { get; } = [string.Empty];
    /// <summary>
    /// Holds only the municipalities of the current city, kept in step by RebuildMunicipalities.
    /// </summary>
    public ObservableCollection<ReferenceItemDto> Municipalities { get; } = [];

    /// <summary>
    /// A new contract starts the day after the latest end date among the rows, or today when no row
    /// has an end date. It also takes the default profile, which is Guid.Empty before profiles
    /// load.
    /// </summary>
    public ICommand AddContractCommand => new RelayCommand(_ => Contracts.Add(new ContractRow
    {
        StartDate = NextStart(Contracts.Select(c => c.EndDate)),
        ProfileId = DefaultProfileId,
    }));

    public ICommand RemoveContractCommand => new RelayCommand(
        row => Contracts.Remove((ContractRow)row!),
        row => row is ContractRow);

    /// <summary>
    /// A new salary tier starts on the first of next month and copies the base of the last row in
    /// list order, not the most recent by date; with no rows it starts at 0.
    /// </summary>
    public ICommand AddSalaryCommand => new RelayCommand(_ => Salaries.Add(new SalaryRow
    {
        EffectiveFrom = NextMonth,
        BaseSalary = Salaries.LastOrDefault()?.BaseSalary ?? 0m,
    }));

    public ICommand RemoveSalaryCommand => new RelayCommand(
        row => Salaries.Remove((SalaryRow)row!),
        row => row is SalaryRow);

    /// <summary>
    /// A new family row is dated today and copies status, children and dependants from the last row
    /// in list order, so only what changed needs to be typed.
    /// </summary>
    public ICommand AddFamilyCommand => new RelayCommand(_ => Families.Add(Families.LastOrDefault() is { } last
        ? new FamilyRow
        {
            EffectiveFrom = DateTime.Today,
            MaritalStatus = last.MaritalStatus,
            Children = last.Children,
            Dependants = last.Dependants,
        }
        : new FamilyRow { EffectiveFrom = DateTime.Today }));

    /// <summary>
    /// Takes the first suggested label not yet used by any row, compared exactly, or an empty label
    /// once all of them are taken.
    /// </summary>
    public ICommand AddIdentifierCommand => new RelayCommand(
        _ => Identifiers.Add(new IdentifierRow
        {
            Label = IdentifierSuggestions.FirstOrDefault(s => Identifiers.All(i => i.Label != s)) ?? string.Empty,
        }));

    public ICommand RemoveIdentifierCommand => new RelayCommand(
        row => Identifiers.Remove((IdentifierRow)row!),
        row => row is IdentifierRow);

    public ICommand RemoveFamilyCommand => new RelayCommand(
        row => Families.Remove((FamilyRow)row!),
        row => row is FamilyRow);

    /// <summary>Le premier du mois prochain — un nouveau palier de salaire part un 1er.</summary>
    private static DateTime NextMonth
    {
        get
        {
            // AddMonths handles the year end: in December the result is the first of January of
            // the next year.
            var now = DateTime.Today;
            return new DateTime(now.Year, now.Month, 1).AddMonths(1);
        }
    }

    /// <summary>
    /// The profile flagged as default, otherwise the first profile. Guid.Empty while none are
    /// loaded, which ApplyDefaultProfile later replaces.
    /// </summary>
    private Guid DefaultProfileId =>
        Profiles.FirstOrDefault(p => p.IsDefault)?.Id ?? Profiles.FirstOrDefault()?.Id ?? Guid.Empty;

    private static DateTime NextStart(IEnumerable<DateTime?> ends)
    {
        // Max over nullable dates ignores nulls and returns null for no rows or no end dates,
        // which falls back to today.
        var end = ends.Max();
        return end is { } date ? date.AddDays(1) : DateTime.Today;
    }

    /// <summary>Charge la fiche du salarié dans le formulaire.</summary>
    public void Load(EmployeeDto e)
    {
        // Id and tag are set first so later notifications already see a saved card. The setters
        // below each raise their own change notifications.
        _id = e.Id;
        _etag = e.Etag;

        Number = e.Number;
        FirstName = e.FirstName;
        LastName = e.LastName;
        BirthDate = e.BirthDate;
        Sex = e.Sex;
        Nationality = e.Nationality ?? string.Empty;
        NationalId = e.NationalId ?? string.Empty;
        CnssNumber = e.CnssNumber ?? string.Empty;
        PprNumber = e.PprNumber ?? string.Empty;
        TaxId = e.TaxId ?? string.Empty;
        Phone = e.Phone ?? string.Empty;
        Email = e.Email ?? string.Empty;
        Department = e.Department ?? string.Empty;
        JobTitle = e.JobTitle ?? string.Empty;
        AddressLine = e.Address?.Line1 ?? string.Empty;
        ZipCode = e.Address?.ZipCode ?? string.Empty;
        City = e.Address?.City ?? string.Empty;
        MunicipalityId = e.Address?.MunicipalityId;
        // Adds the stored department, job title and city to their lists when the catalogue lacks
        // them, whether or not the catalogue has loaded yet.
        KeepStoredChoices();
        BankName = e.BankAccount?.BankName ?? string.Empty;
        AccountNumber = e.BankAccount?.AccountNumber ?? string.Empty;
        PaymentMethod = e.PaymentMethod;
        // Repeated after the bank fields so the stored bank name is kept too; values already
        // present are skipped.
        KeepStoredChoices();
        HireDate = e.HireDate;
        TerminationDate = e.TerminationDate;
        Situation = e.Situation;

        // Each collection is cleared and refilled from the record, dropping rows added by StartNew
        // or unsaved edits.
        Replace(Contracts, e.Contracts.Select(ContractRow.From));
        Replace(Salaries, e.Salaries.Select(SalaryRow.From));
        Replace(Families, e.Families.Select(FamilyRow.From));
        Replace(Identifiers, (e.OtherIdentifiers ?? []).Select(IdentifierRow.From));
        // Empty offered list: only the record's tags are added, and all ticks are reset to match
        // the record.
        ShowTags([], e.Tags ?? []);
        _isCimr = e.Cimr is not null;
        CimrMemberNumber = e.Cimr?.MemberNumber ?? string.Empty;
        CimrCategory = e.Cimr?.Category ?? 0;
        CimrRate = e.Cimr?.Rate ?? 6m;
        CimrAffiliationDate = e.Cimr?.AffiliationDate;
        CimrSplit = e.Cimr?.SplitAtCnssCeiling ?? false;
        LeaveOpeningDays = e.LeaveOpening?.Days;
        LeaveOpeningDate = e.LeaveOpening?.From;

        // An empty property name tells WPF bindings that every property changed. This refreshes
        // derived values and fields written directly, such as the CIMR flag.
        OnPropertyChanged(string.Empty);
        // Needed because _id changed and the CanExecute lambdas read it directly.
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Clears and re-adds instead of replacing the collection, because bindings hold the collection
    /// instance.
    /// </summary>
    private static void Replace<T>(ObservableCollection<T> target, IEnumerable<T> items)
    {
        target.Clear();
        foreach (var item in items)
        {
            target.Add(item);
        }
    }

    private async Task LoadCataloguesAsync()
    {
        // The tags used by other employees come first, passing the current ticks so a card loaded
        // before this call keeps its selection. Reference lists follow.
        try
        {
            // Les étiquettes d'autres salariés remplissent d'abord la grille : on choisit dans
            // les mêmes qu'à côté — la saisie libre vient en second.
            ShowTags(await _employees.GetTagsAsync(), SelectedTags);

            // Les services, fonctions et villes enregistrés au poste : des listes de choix pour
            // la fiche, jamais une contrainte — la saisie libre reste de mise.
            var items = await _parameters.GetReferenceItemsAsync();
            // Each list is synced with the field's current value so an entry outside the catalogue
            // stays selectable.
            Sync(Departments, items.Where(i => i.Kind == ReferenceKind.Department).Select(i => i.Label), Department);
            Sync(JobTitles, items.Where(i => i.Kind == ReferenceKind.JobFunction).Select(i => i.Label), JobTitle);
            Sync(Cities, items.Where(i => i.Kind == ReferenceKind.City).Select(i => i.Label), City);
            Sync(Banks, items.Where(i => i.Kind == ReferenceKind.Bank).Select(i => i.Label), BankName);

            // Cached for RebuildMunicipalities, which runs again every time City changes.
            _allCities = [.. items.Where(i => i.Kind == ReferenceKind.City)];
            _allMunicipalities = [.. items.Where(i => i.Kind == ReferenceKind.Municipality)];
            RebuildMunicipalities();
        }
        catch (AccessDeniedException)
        {
            // Sans accès aux paramètres, la saisie reste libre.
        }
        catch (Exception ex)
        {
            // Other failures are reported and the lists keep whatever they already held. Access
            // denial is silent and leaves free entry.
            _notifications.Error($"Les services, fonctions et villes n'ont pas pu être chargés : {ex.GetBaseException().Message}",
                Title);
        }
    }

    /// <summary>
    /// Les communes proposées : celles de la ville saisie si elle est dans la liste, sinon
    /// aucune — une ville nouvelle, saisie à la main, n'a pas de commune rattachée.
    /// </summary>
    private void RebuildMunicipalities()
    {
        // The typed city is looked up in the catalogue ignoring case. A city typed by hand has no
        // match, so cityId is null.
        var cityId = _allCities
            .FirstOrDefault(c => string.Equals(c.Label, City, StringComparison.CurrentCultureIgnoreCase))?.Id;
        // The null check stops municipalities without a parent from matching a null cityId, so an
        // unknown city offers no municipality.
        var wanted = _allMunicipalities.Where(m => m.ParentId == cityId && cityId is not null).ToList();

        // Stale entries are removed and missing ones added, rather than clearing the list, so
        // entries valid for both cities stay in place. ToList snapshots before removal.
        foreach (var stale in Municipalities.Where(m => wanted.All(w => w.Id != m.Id)).ToList())
        {
            Municipalities.Remove(stale);
        }

        foreach (var municipality in wanted.Where(w => Municipalities.All(m => m.Id != w.Id)))
        {
            Municipalities.Add(municipality);
        }
    }

    /// <summary>
    /// Les choix du catalogue (vide compris) pour une liste de saisie, sans retirer la valeur
    /// déjà saisie — un choix n'est jamais une contrainte.
    /// </summary>
    private static void Sync(ObservableCollection<string> options, IEnumerable<string> labels, string current)
    {
        // Example: options "", "RH", "Old" with catalogue "RH", "Compta" and current "Old" become
        // "", "RH", "Old", "Compta". The comparison is case-sensitive.
        var wanted = labels.Prepend(string.Empty).ToList();
        foreach (var extra in options.Where(o => !wanted.Contains(o) && o != current).ToList())
        {
            options.Remove(extra);
        }

        foreach (var missing in wanted.Where(l => !options.Contains(l)))
        {
            options.Add(missing);
        }

        // Une valeur stockée hors catalogue reste proposée.
        if (current.Length > 0 && !options.Contains(current))
        {
            options.Add(current);
        }
    }

    /// <summary>
    /// Les listes gardent la valeur de la fiche chargée, même absente du catalogue — la saisie
    /// ne se perd pas plus qu'au chargement.
    /// </summary>
    private void KeepStoredChoices()
    {
        // Empty values are skipped, since each list already starts with an empty entry.
        Keep(Departments, Department);
        Keep(JobTitles, JobTitle);
        Keep(Cities, City);
        Keep(Banks, BankName);

        void Keep(ObservableCollection<string> options, string value)
        {
            if (value.Length > 0 && !options.Contains(value))
            {
                options.Add(value);
            }
        }
    }

    private async Task LoadProfilesAsync()
    {
        try
        {
            // After the profiles arrive, contracts still without a profile get the default one,
            // covering a StartNew that ran before this load.
            Replace(Profiles, await _parameters.GetProfilesAsync());
            ApplyDefaultProfile();
        }
        catch (Exception ex)
        {
            _notifications.Error($"Les profils de paie n'ont pas pu être chargés : {ex.GetBaseException().Message}",
                Title);
        }
    }

    /// <summary>Le profil par défaut, pour tout contrat laissé sans profil.</summary>
    private void ApplyDefaultProfile()
    {
        // With no profiles loaded nothing changes, and contracts keep Guid.Empty.
        if ((Profiles.FirstOrDefault(p => p.IsDefault) ?? Profiles.FirstOrDefault()) is not { } profile)
        {
            return;
        }

        // Only rows still at Guid.Empty are touched; a profile already chosen is never
        // overwritten.
        foreach (var contract in Contracts.Where(c => c.ProfileId == Guid.Empty))
        {
            contract.ProfileId = profile.Id;
        }

        // Le tableau doit montrer le profil une fois posé.
        OnPropertyChanged(nameof(Contracts));
    }

    private void OnTitleChanged()
    {
        // Lists every property whose text depends on the number or the names.
        OnPropertyChanged(nameof(NumberBadge));
        OnPropertyChanged(nameof(TabTitle));
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(FullName));
    }

    /// <summary>
    /// Any exception thrown here surfaces inside SaveAsync's try and is reported there, and nothing
    /// is sent.
    /// </summary>
    private SaveEmployeeCommand BuildCommand()
    {
        // The address is dropped only when line, city and municipality are all empty; a zip code
        // alone is not kept. A fresh Guid is generated on each build.
        var address = string.IsNullOrWhiteSpace(AddressLine) && string.IsNullOrWhiteSpace(City) && MunicipalityId is null
            ? null
            : new Address(Guid.NewGuid(), "Domicile", AddressLine.Trim(), null, City.Trim(), ZipCode.Trim(),
                "Maroc", AddressType.Home, MunicipalityId);

        // Bank details are sent only for a transfer with an account number. A bank name alone, or
        // any details under another payment method, are not sent.
        BankAccount? bank = IsTransfer && !string.IsNullOrWhiteSpace(AccountNumber)
            ? new BankAccount(BankName.Trim(), null, AccountNumber.Trim(), null, null, null)
            : null;

        // A blank number is sent as null, and the success message shows the number returned. A
        // missing hire date becomes today. CIMR and leave opening are always wrapped, with null
        // inside when absent; a missing affiliation date or leave date throws.
        return new SaveEmployeeCommand(
            Id: _id,
            Number: string.IsNullOrWhiteSpace(Number) ? null : Number,
            FirstName: FirstName,
            LastName: LastName,
            BirthDate: BirthDate,
            Sex: Sex,
            Nationality: NullIfEmpty(Nationality),
            NationalId: NullIfEmpty(NationalId),
            CnssNumber: NullIfEmpty(CnssNumber),
            PprNumber: NullIfEmpty(PprNumber),
            TaxId: NullIfEmpty(TaxId),
            ResidencePermit: null,
            Address: address,
            Phone: NullIfEmpty(Phone),
            Email: NullIfEmpty(Email),
            Department: NullIfEmpty(Department),
            JobTitle: NullIfEmpty(JobTitle),
            BankAccount: bank,
            HireDate: HireDate ?? DateTime.Today,
            Situation: Situation,
            Contracts: Contracts.Select(c => c.ToContract()).ToList(),
            Salaries: Salaries.Select(s => s.ToRevision()).ToList(),
            Families: Families.Select(f => f.ToSituation()).ToList(),
            Etag: _etag,
            PaymentMethod: PaymentMethod,
            OtherIdentifiers: Identifiers.Select(i => i.ToIdentifier()).ToList(),
            Cimr: new CimrChange(IsCimrAffiliate
                ? new CimrAffiliation(NullIfEmpty(CimrMemberNumber), CimrCategory, CimrRate,
                    CimrAffiliationDate ?? throw new InvalidOperationException("La date d'affiliation CIMR est obligatoire."),
                    CimrSplit)
                : null),
            Tags: SelectedTags,
            LeaveOpening: new LeaveOpeningChange(LeaveOpeningDays is { } days
                ? new LeaveOpening(LeaveOpeningDate
                    ?? throw new InvalidOperationException(
                        "La date du solde de congé repris est obligatoire (premier jour de l'exercice)."), days)
                : null));
    }

    /// <summary>
    /// White space alone counts as empty; other values are sent trimmed.
    /// </summary>
    private static string? NullIfEmpty(string value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private async Task SaveAsync()
    {
        PendingEdits.Commit();

        // Disables the busy-gated commands until the finally block runs.
        SetBusy(true);
        try
        {
            // Read before the call, since Load below sets _id.
            var created = _id is null;
            var saved = await _employees.SaveAsync(BuildCommand());
            // Reloading from the reply picks up the server's id, number and new tag, so later
            // saves update this record.
            Load(saved);
            _notifications.Success(created ? $"Salarié {saved.Number} créé." : "Salarié enregistré.", "Salariés");
            // Raised after Load, so handlers see the refreshed card.
            Saved?.Invoke(this, saved.Id);
        }
        catch (Exception ex)
        {
            _notifications.Error($"Le salarié n'a pas pu être enregistré : {ex.GetBaseException().Message}", "Salariés");
        }
        finally
        {
            // The finally block re-enables the commands whether the save succeeded or failed.
            SetBusy(false);
        }
    }

    private async Task DeleteAsync()
    {
        // Deletion goes ahead only on a true answer; a missing Confirm delegate cancels it.
        if (_id is not { } id
            || Confirm?.Invoke($"Supprimer {FullName} ? Seul un salarié sans bulletin peut être supprimé ; "
                               + "sinon, déclarez sa sortie.", "Salariés") is not true)
        {
            return;
        }

        SetBusy(true);
        try
        {
            await _employees.DeleteAsync(id);
            _notifications.Success("Salarié supprimé.", "Salariés");
            // The form is not cleared; handlers of Deleted decide what happens to the card.
            Deleted?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            _notifications.Error($"Le salarié n'a pas pu être supprimé : {ex.GetBaseException().Message}", "Salariés");
        }
        finally
        {
            SetBusy(false);
        }
    }

    /// <summary>
    /// Le salarié quitte la paye : la date et le motif se donnent en même temps.
    /// </summary>
    private async Task TerminateAsync()
    {
        // A null from AskTermination, or no delegate at all, cancels the termination; otherwise
        // the tuple gives the date and reason.
        if (_id is not { } id || AskTermination?.Invoke() is not (var date, var reason))
        {
            return;
        }

        SetBusy(true);
        try
        {
            // The service returns the updated employee, and Load then sets TerminationDate and
            // everything that depends on it.
            var saved = await _employees.TerminateAsync(id, date, reason);
            Load(saved);
            _notifications.Success($"Sortie enregistrée au {date:d}.", "Salariés");
            // Raised with the known id after the reload, as for a save.
            Saved?.Invoke(this, id);
        }
        catch (Exception ex)
        {
            _notifications.Error($"La sortie n'a pas pu être enregistrée : {ex.GetBaseException().Message}", "Salariés");
        }
        finally
        {
            SetBusy(false);
        }
    }

    private void SetBusy(bool busy)
    {
        // CommandManager has no way to notice this field changing, so the requery is forced here.
        _isBusy = busy;
        CommandManager.InvalidateRequerySuggested();
    }
}
