/*
 * Edits the currently open company. The constructor copies `workspace.CurrentCompany` into
 * bindable properties through `Apply`, then starts loading the city, municipality and bank
 * catalogues without awaiting them. Setters normalise nulls and raise change notifications, and
 * the `City` setter rebuilds the `Municipalities` list from the loaded catalogues. Each bank
 * account row is hooked so that choosing one payroll account clears the flag on the others.
 * `SaveAsync` turns the fields into an `UpdateCompanyCommand`, sends it through the workspace and
 * re-applies the returned company, while `_isBusy` disables `Save` during the call.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using QuadaNex.Client.Wpf.Models;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Security;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.ValueObjects;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Fiche société — l'onglet du dossier où l'on rassemble l'identité, les coordonnées,
/// et tout le bloc bancaire.
/// Les champs « Autres organismes » (mutuelles, prévoyance, assurance, retraite) sont ouverts :
/// on les nomme comme on veut, on n'est pas enfermé dans une liste fixe.
/// </summary>
public sealed class CompanyCardViewModel : ObservableBase, ICardViewModel
{
    // Valeurs proposées pour le type des organismes ; l'utilisateur peut la changer librement.
    private static readonly IReadOnlyList<string> Suggestions = ["CIMR", "Mutuelle", "Assurance accident du travail", "Caisse complémentaire", "Autre"];

    /// <summary>Noms de villes proposés.</summary>
    public ObservableCollection<string> Cities { get; } = [];

    /// <summary>Noms des banques proposés.</summary>
    public ObservableCollection<string> Banks { get; } = [];

    /// <summary>Communes de la ville choisie.</summary>
    public ObservableCollection<ReferenceItemDto> Municipalities { get; } = [];

    /// <summary>Comptes bancaires de la société.</summary>
    public ObservableCollection<BankAccountRow> Accounts { get; } = [];

    /// <summary>Autres organismes de la société.</summary>
    public ObservableCollection<IdentifierRow> Identifiers { get; } = [];

    /// <summary>
    /// Full reference lists, split by kind. They stay empty until `LoadCataloguesAsync` finishes,
    /// so `RebuildMunicipalities` finds nothing before then.
    /// </summary>
    private IReadOnlyList<ReferenceItemDto> _cities = [];
    private IReadOnlyList<ReferenceItemDto> _municipalities = [];

    private readonly IWorkspaceService _workspace;
    private readonly IParametersService _parameters;
    private readonly INotificationService _notifications;
    /// <summary>
    /// Last applied company. `SaveAsync` takes from it the values this card does not edit (address
    /// id, label, `Line2`, country, type, and `BankAccount`), and `Apply` replaces it after each
    /// save.
    /// </summary>
    private CompanyDto _company;
    private string _name = string.Empty, _ifNumber = string.Empty, _tpNumber = string.Empty, _rcNumber = string.Empty, _rcCity = string.Empty, _iceNumber = string.Empty, _cnssNumber = string.Empty, _activity = string.Empty;
    private string _phone = string.Empty, _mobile = string.Empty, _fax = string.Empty, _email = string.Empty;
    private string _addressLine = string.Empty, _zipCode = string.Empty, _city = string.Empty;
    private string _signatoryName = string.Empty, _signatoryTitle = string.Empty, _logoPath = string.Empty;
    private LegalStatus? _legalStatus;
    private decimal? _capital;
    private Guid? _municipalityId;
    private bool _isBusy;

    public CompanyCardViewModel(IWorkspaceService workspace, IParametersService parameters, INotificationService notifications, ClientAccess access)
    {
        _workspace = workspace;
        _parameters = parameters;
        _notifications = notifications;
        // The card cannot be built without an open company; the constructor throws instead of
        // working on a null DTO.
        _company = workspace.CurrentCompany ?? throw new InvalidOperationException("Aucun dossier n'est ouvert.");

        // Enregistrement réservé aux administrateurs.
        SaveCommand = new RelayCommand(async _ => await SaveAsync(), _ => access.IsAdmin && !_isBusy);
        CloseCommand = new RelayCommand(_ => CloseRequested?.Invoke(this, EventArgs.Empty));
        AddAccountCommand = new RelayCommand(_ => AddAccount());
        RemoveAccountCommand = new RelayCommand(row => RemoveAccount((BankAccountRow)row!), row => row is BankAccountRow);
        // The new row gets the first suggestion not already used as a label. For example, with
        // `"CIMR"` and `"Mutuelle"` taken it gets `"Assurance accident du travail"`; once all five
        // suggestions are in use, the label is empty.
        AddIdentifierCommand = new RelayCommand(_ => Identifiers.Add(new IdentifierRow { Label = Suggestions.FirstOrDefault(s => Identifiers.All(i => i.Label != s)) ?? string.Empty }));
        RemoveIdentifierCommand = new RelayCommand(row => Identifiers.Remove((IdentifierRow)row!), row => row is IdentifierRow);
        // `BrowseLogo` is supplied by the page; while it is null the command does nothing.
        BrowseLogoCommand = new RelayCommand(_ => BrowseLogo?.Invoke());
        // Enabled only while a logo path is set. The `LogoPath` setter triggers a requery so this
        // state follows the field.
        RemoveLogoCommand = new RelayCommand(_ => LogoPath = string.Empty, _ => LogoPath.Length > 0);

        // `Apply` runs before the catalogues arrive, so the `City` setter finds no municipalities
        // yet. Because its clearing check needs a non-empty catalogue, the stored `MunicipalityId`
        // is kept.
        Apply(_company);
        // Not awaited; `LoadCataloguesAsync` catches its own failures and reports them as
        // notifications.
        _ = LoadCataloguesAsync();
    }

    /// <summary>Levé après l'enregistrement, avec l'id de la société.</summary>
    public event EventHandler<Guid>? Saved;
    public event EventHandler? CloseRequested;
    // Une fiche unique par dossier : elle ne se supprime pas.
    public event EventHandler? Deleted { add { } remove { } }

    /// <summary>Demande de choix du logo — la page ouvre l'explorateur de fichiers.</summary>
    public Action? BrowseLogo { get; set; }

    public string TabTitle => "Fiche société";
    public string Caption => "Dossier";
    /// <summary>
    /// Falls back to the tab title when the name is blank. The `Name` setter raises `Title` so the
    /// header follows typing.
    /// </summary>
    public string Title => string.IsNullOrWhiteSpace(Name) ? "Fiche société" : Name;
    /// <summary>
    /// Has no setter of its own, so `Apply` raises its change notification explicitly when
    /// `_company` is replaced.
    /// </summary>
    public string CodeBadge => _company.Code;

    public ICommand SaveCommand { get; }
    public ICommand CloseCommand { get; }
    public ICommand AddAccountCommand { get; }
    public ICommand RemoveAccountCommand { get; }
    public ICommand AddIdentifierCommand { get; }
    public ICommand RemoveIdentifierCommand { get; }
    public ICommand BrowseLogoCommand { get; }
    public ICommand RemoveLogoCommand { get; }

    /// <summary>Types proposés pour les organismes — l'utilisateur peut en saisir un autre.</summary>
    public IReadOnlyList<string> IdentifierSuggestions => Suggestions;

    public IReadOnlyList<OptionItem<LegalStatus>> LegalStatuses => Texts.LegalStatuses;

    public string Name
    {
        get => _name;
        // `Title` is notified only when `Set` reports that the value actually changed.
        set { if (Set(ref _name, value ?? string.Empty)) OnPropertyChanged(nameof(Title)); }
    }

    public LegalStatus? LegalStatus { get => _legalStatus; set => Set(ref _legalStatus, value); }
    public decimal? Capital { get => _capital; set => Set(ref _capital, value); }
    /// <summary>
    /// Null input is stored as an empty string, so later `Length`, `Trim` and `NullIfEmpty` calls
    /// never see null.
    /// </summary>
    public string IfNumber { get => _ifNumber; set => Set(ref _ifNumber, value ?? string.Empty); }
    public string TpNumber { get => _tpNumber; set => Set(ref _tpNumber, value ?? string.Empty); }
    public string RcNumber { get => _rcNumber; set => Set(ref _rcNumber, value ?? string.Empty); }
    public string RcCity { get => _rcCity; set => Set(ref _rcCity, value ?? string.Empty); }
    public string IceNumber { get => _iceNumber; set => Set(ref _iceNumber, value ?? string.Empty); }
    public string CnssNumber { get => _cnssNumber; set => Set(ref _cnssNumber, value ?? string.Empty); }
    public string Activity { get => _activity; set => Set(ref _activity, value ?? string.Empty); }

    public string Phone { get => _phone; set => Set(ref _phone, value ?? string.Empty); }
    public string Mobile { get => _mobile; set => Set(ref _mobile, value ?? string.Empty); }
    public string Fax { get => _fax; set => Set(ref _fax, value ?? string.Empty); }
    public string Email { get => _email; set => Set(ref _email, value ?? string.Empty); }
    public string AddressLine { get => _addressLine; set => Set(ref _addressLine, value ?? string.Empty); }
    public string ZipCode { get => _zipCode; set => Set(ref _zipCode, value ?? string.Empty); }
    public string SignatoryName { get => _signatoryName; set => Set(ref _signatoryName, value ?? string.Empty); }
    public string SignatoryTitle { get => _signatoryTitle; set => Set(ref _signatoryTitle, value ?? string.Empty); }
    /// <summary>
    /// The requery lets `RemoveLogoCommand` re-evaluate its `LogoPath.Length &gt; 0` condition.
    /// </summary>
    public string LogoPath { get => _logoPath; set { if (Set(ref _logoPath, value ?? string.Empty)) CommandManager.InvalidateRequerySuggested(); } }

    /// <summary>Ville de l'adresse (nom).</summary>
    public string City
    {
        get => _city;
        set
        {
            // An unchanged city returns early and leaves the municipality list and selection
            // untouched.
            if (!Set(ref _city, value ?? string.Empty)) return;
            // The rebuild reads `City`, so it must run after the field is stored and before the
            // selected municipality is checked against the new list.
            RebuildMunicipalities();
            // Commune d'une autre ville : on la défait plutôt que de garder un code faux.
            if (_municipalityId is { } chosen && _municipalities.Count > 0 && Municipalities.All(m => m.Id != chosen))
                MunicipalityId = null;
        }
    }

    /// <summary>Commune de l'adresse (id).</summary>
    public Guid? MunicipalityId { get => _municipalityId; set => Set(ref _municipalityId, value); }

    private void Apply(CompanyDto company)
    {
        // Every field is overwritten through its setter, so each change raises its notification.
        // `_company` is replaced first because `CodeBadge` and `SaveAsync` read it.
        _company = company;
        Name = company.Name;
        LegalStatus = company.LegalStatus;
        Capital = company.Capital;
        IfNumber = company.IfNumber ?? string.Empty;
        TpNumber = company.TpNumber ?? string.Empty;
        RcNumber = company.RcNumber ?? string.Empty;
        RcCity = company.Payroll?.RcCity ?? string.Empty;
        IceNumber = company.IceNumber ?? string.Empty;
        CnssNumber = company.CnssNumber ?? string.Empty;
        Activity = company.Payroll?.Activity ?? string.Empty;
        Phone = company.Phone ?? string.Empty;
        Mobile = company.Mobile ?? string.Empty;
        Fax = company.Fax ?? string.Empty;
        Email = company.Email ?? string.Empty;
        AddressLine = company.Address?.Line1 ?? string.Empty;
        ZipCode = company.Address?.ZipCode ?? string.Empty;
        // `City` is set before `MunicipalityId`, so a clear triggered by the `City` setter cannot
        // wipe the incoming id.
        City = company.Address?.City ?? string.Empty;
        MunicipalityId = company.Address?.MunicipalityId;
        SignatoryName = company.Payroll?.SignatoryName ?? string.Empty;
        SignatoryTitle = company.Payroll?.SignatoryTitle ?? string.Empty;
        LogoPath = company.LogoPath ?? string.Empty;

        // Keeps the stored city selectable even when it is not in the catalogue.
        if (City.Length > 0 && !Cities.Contains(City)) Cities.Add(City);
        // An empty entry at the top lets the user clear the city. `Cities` and `Banks` are never
        // cleared, so applying again after a save only adds entries.
        if (!Cities.Contains(string.Empty)) Cities.Insert(0, string.Empty);

        Accounts.Clear();
        foreach (var account in company.Payroll?.BankAccounts ?? [])
            Accounts.Add(Hook(BankAccountRow.From(account)));

        Identifiers.Clear();
        foreach (var identifier in company.Payroll?.OtherIdentifiers ?? [])
            Identifiers.Add(IdentifierRow.From(identifier));

        // Bank names already used by accounts are added to the suggestions if the catalogue lacks
        // them.
        foreach (var bank in Accounts.Select(a => a.BankName).Where(b => b.Length > 0 && !Banks.Contains(b)))
            Banks.Add(bank);

        OnPropertyChanged(nameof(CodeBadge));
    }

    /// <summary>Le compte coché « paie » — on s'assure qu'il n'y en a qu'un seul.</summary>
    private BankAccountRow Hook(BankAccountRow row)
    {
        // The callback receives the chosen row and unchecks every other account flagged for
        // payroll, leaving at most one.
        row.PayrollChosen = chosen =>
        {
            foreach (var other in Accounts.Where(a => !ReferenceEquals(a, chosen) && a.IsPayrollAccount))
                other.IsPayrollAccount = false;
        };
        return row;
    }

    private void AddAccount()
    {
        // The first account is labelled `"Compte principal"`; with two accounts already present,
        // the new one becomes `"Compte 3"`.
        var account = Hook(new BankAccountRow { Label = Accounts.Count == 0 ? "Compte principal" : $"Compte {Accounts.Count + 1}" });
        Accounts.Add(account);
        // A lone account is made the payroll account automatically.
        if (Accounts.Count == 1) account.IsPayrollAccount = true;
    }

    private void RemoveAccount(BankAccountRow row)
    {
        Accounts.Remove(row);
        // If the removed row carried the payroll flag, the first remaining account takes it; when
        // no account remains, nothing is flagged.
        if (row.IsPayrollAccount && Accounts.FirstOrDefault() is { } first) first.IsPayrollAccount = true;
    }

    /// <summary>Catalogues de la société : villes, banques et communes de référence.</summary>
    private async Task LoadCataloguesAsync()
    {
        try
        {
            // One call returns every kind of reference item; the lines below split it by `Kind`.
            var reference = await _parameters.GetReferenceItemsAsync();
            _cities = reference.Where(i => i.Kind == ReferenceKind.City).ToList();
            _municipalities = reference.Where(i => i.Kind == ReferenceKind.Municipality).ToList();
            // Catalogue cities are appended after the entries `Apply` added, skipping exact
            // (case-sensitive) duplicates; banks follow the same rule.
            foreach (var city in _cities.Select(c => c.Label).Where(label => !Cities.Contains(label)))
                Cities.Add(city);
            foreach (var bank in reference.Where(i => i.Kind == ReferenceKind.Bank).Select(i => i.Label).Where(label => !Banks.Contains(label)))
                Banks.Add(bank);
            // Rebuilds now that catalogues exist, for the city already applied. `MunicipalityId`
            // is not checked or cleared here.
            RebuildMunicipalities();
        }
        catch (AccessDeniedException)
        {
            // Accès refusé : pas de notification.
        }
        catch (Exception ex)
        {
            // Any other failure is reported with the innermost exception's message; the lists keep
            // whatever they already held.
            _notifications.Error($"Les villes, communes et banques n'ont pas pu être chargées : {ex.GetBaseException().Message}", TabTitle);
        }
    }

    /// <summary>Recalcule les communes affichées pour la ville saisie (comparaison insensible à la casse).</summary>
    private void RebuildMunicipalities()
    {
        // The city is matched by label, ignoring case. With no match, `cityId` is null, `wanted`
        // is empty, and every municipality is removed.
        var cityId = _cities.FirstOrDefault(c => string.Equals(c.Label, City, StringComparison.CurrentCultureIgnoreCase))?.Id;
        var wanted = _municipalities.Where(m => cityId is not null && m.ParentId == cityId).ToList();
        // `ToList` snapshots the stale items, because removing from the collection while
        // enumerating it would throw. Items present in both lists stay in place.
        foreach (var stale in Municipalities.Where(m => wanted.All(w => w.Id != m.Id)).ToList())
            Municipalities.Remove(stale);
        foreach (var add in wanted.Where(w => Municipalities.All(m => m.Id != w.Id)))
            Municipalities.Add(add);
    }

    private async Task SaveAsync()
    {
        PendingEdits.Commit();
        // A blank company name stops the save with a warning, before the busy flag is set.
        if (string.IsNullOrWhiteSpace(Name))
        {
            _notifications.Warning("La raison sociale est obligatoire.", TabTitle);
            return;
        }
        // Raising the busy flag and requerying disables `Save` while the update is awaited.
        _isBusy = true;
        CommandManager.InvalidateRequerySuggested();
        try
        {
            // No address is sent when the line, city and municipality are all empty; a zip code
            // alone does not create one. Otherwise the existing id, label, `Line2`, country and
            // type are reused, with defaults for a new address.
            var address = string.IsNullOrWhiteSpace(AddressLine) && string.IsNullOrWhiteSpace(City) && MunicipalityId is null
                ? null
                : new Address(
                    _company.Address?.Id ?? Guid.NewGuid(),
                    _company.Address?.Label ?? "Siège",
                    AddressLine.Trim(),
                    _company.Address?.Line2,
                    City.Trim(),
                    NullIfEmpty(ZipCode),
                    _company.Address?.Country ?? "Maroc",
                    _company.Address?.Type ?? AddressType.HeadOffice,
                    MunicipalityId);
            // The collection expressions copy the rows into lists, so later edits to the rows do
            // not reach the command.
            IReadOnlyList<CompanyBankAccount> accounts = [.. Accounts.Select(a => a.ToAccount())];
            var payroll = new CompanyPayrollInfo(
                accounts,
                NullIfEmpty(Activity),
                NullIfEmpty(RcCity),
                NullIfEmpty(SignatoryName),
                NullIfEmpty(SignatoryTitle),
                [.. Identifiers.Select(i => i.ToIdentifier())]);
            // `_company.BankAccount` is passed through unchanged; the editable accounts travel
            // inside `payroll`.
            var saved = await _workspace.UpdateCurrentAsync(new UpdateCompanyCommand(
                _company.Id,
                Name.Trim(),
                LegalStatus,
                NullIfEmpty(IceNumber),
                NullIfEmpty(RcNumber),
                NullIfEmpty(IfNumber),
                NullIfEmpty(TpNumber),
                NullIfEmpty(CnssNumber),
                Capital,
                _company.BankAccount,
                NullIfEmpty(Mobile),
                NullIfEmpty(Phone),
                NullIfEmpty(Fax),
                NullIfEmpty(Email),
                NullIfEmpty(LogoPath),
                address,
                payroll));
            // Re-applying the returned company shows the stored values and refreshes `_company`
            // for the next save.
            Apply(saved);
            _notifications.Success("Fiche société enregistrée.", TabTitle);
            // `Saved` is raised only after a successful update.
            Saved?.Invoke(this, saved.Id);
        }
        catch (Exception ex)
        {
            _notifications.Error($"La fiche société n'a pas pu être enregistrée : {ex.GetBaseException().Message}", TabTitle);
        }
        finally
        {
            // Runs on success and failure alike, so `Save` becomes enabled again.
            _isBusy = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// `"  "` becomes null and `" abc "` becomes `"abc"`, so blank fields are sent as null and the
    /// rest are trimmed.
    /// </summary>
    private static string? NullIfEmpty(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
