/*
 * Builds the payroll settings screen: a fixed list of sections, each pairing a sidebar group and
 * title with a factory for its page, exposed both as a list and as a grouped collection view for
 * the sidebar. Selecting a section, through the bound property or Show, raises notifications for
 * SelectedSection and CurrentPage. Reading CurrentPage makes the section build and refresh its
 * page on first use. The remaining classes are list pages derived from EditableListViewModel: each
 * supplies a new-row template, loading, per-row validation, save, delete and a description, and
 * two add an Initialize command that asks the service to add standard entries.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Input;
using Smartmill.Sdk.Wpf.Utils;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Models;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Client.Wpf.Services.Printing;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Wpf.ViewModels.Parameters;

/// <summary>
/// Paramétrage de la paie : barreau latéral des rubriques, regroupées par groupe, chacune ouvrant sa page.
/// </summary>
public sealed class ParametersViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Section titles, and also the keys Show looks up by exact string comparison. Several are
    /// passed again as the page title of a ReferenceListViewModel, so the sidebar entry and the
    /// page heading use the same text.
    /// </summary>
    public const string ProfilesSection = "Profils de paie";
    public const string EarningsSection = "Indemnités et primes";
    public const string FundsSection = "Organismes sociaux";
    public const string HolidaysSection = "Jours fériés";
    public const string FunctionsSection = "Fonctions";
    public const string ServicesSection = "Services";
    public const string CitiesSection = "Villes";
    public const string BanksSection = "Banques";
    public const string TagsSection = "Étiquettes";
    public const string MunicipalitiesSection = "Communes";
    public const string AccountingSection = "Comptes du journal";
    public const string LegalSection = "Paramètres légaux";
    public const string PrintTemplatesSection = "Modèles d'impression";

    /// <summary>
    /// Never null after construction: the constructor sets it to the first section and the setter
    /// ignores null, so CurrentPage dereferences it without a check.
    /// </summary>
    private ParameterSection _selectedSection;

    public ParametersViewModel(IParametersService service, INotificationService notifications, ClientAccess access,
        IPrintService print)
    {
        // Each entry stores only a factory, so no page view model is created here and no service
        // call is made; a page is built the first time its section's Page is read. List order is
        // sidebar order within each group. The four reference lists share one class and differ by
        // ReferenceKind, title, subtitle, empty-list hint and the lower-case noun passed after it.
        Sections =
        [
            new("Paie", ProfilesSection, () => new ProfileListViewModel(service, notifications, access)),
            new("Paie", EarningsSection, () => new EarningListViewModel(service, notifications, access)),
            new("Paie", FundsSection, () => new FundListViewModel(service, notifications, access)),
            new("Organisation", FunctionsSection, () => new ReferenceListViewModel(ReferenceKind.JobFunction, FunctionsSection, "Fonctions proposées sur la fiche du salarié (comptable, chauffeur, chef d'équipe…). La fiche garde le texte choisi : renommer une fonction ici ne modifie pas les fiches déjà enregistrées.", "Aucune fonction. Cliquez sur « Ajouter » (ex. Comptable, Chauffeur, Ouvrier…).", "fonction", service, notifications, access)),
            new("Organisation", ServicesSection, () => new ReferenceListViewModel(ReferenceKind.Department, ServicesSection, "Services de l'entreprise proposés sur la fiche du salarié. La fiche garde le texte choisi : renommer un service ici ne modifie pas les fiches déjà enregistrées.", "Aucun service. Cliquez sur « Ajouter » (ex. Comptabilité, Production, Commercial…).", "service", service, notifications, access)),
            new("Paie", BanksSection, () => new ReferenceListViewModel(ReferenceKind.Bank, BanksSection, "Banques proposées sur la fiche du salarié pour le paiement des salaires. La fiche garde le texte choisi : renommer une banque ici ne modifie pas les fiches déjà enregistrées.", "Aucune banque. Cliquez sur « Ajouter » (ex. Attijariwafa bank, Banque Populaire, CIH…).", "banque", service, notifications, access)),
            new("Organisation", TagsSection, () => new ReferenceListViewModel(ReferenceKind.Tag, TagsSection, "Étiquettes que l'on coche sur la fiche du salarié pour le retrouver et regrouper les salariés (chantier, site, équipe…) : la liste des salariés et celle des bulletins se filtrent par étiquette. Renommer une étiquette ici ne modifie pas les fiches déjà enregistrées.", "Aucune étiquette. Cliquez sur « Ajouter » (ex. Chantier Nord, Siège, Équipe de nuit…).", "étiquette", service, notifications, access)),
            new("Adresses", CitiesSection, () => new ReferenceListViewModel(ReferenceKind.City, CitiesSection, "Villes de l'entreprise et des salariés. Les communes (avec leur code pour la télédéclaration de l'IR) s'y rattachent.", "Aucune ville. Cliquez sur « Ajouter » (ex. Casablanca, Rabat, Marrakech…).", "ville", service, notifications, access)),
            new("Adresses", MunicipalitiesSection, () => new MunicipalityListViewModel(service, notifications, access)),
            new("Comptabilité", AccountingSection, () => new AccountListViewModel(service, notifications, access)),
            new("Calendrier", HolidaysSection, () => new HolidayListViewModel(service, notifications, access)),
            new("Législation", LegalSection, () => new LegalParametersViewModel(service, notifications, access)),
            new("Impression", PrintTemplatesSection, () => new PrintTemplatesViewModel(print, notifications))
        ];
        SectionsView = CollectionViewSource.GetDefaultView(Sections);
        // Groups the sidebar by the Group text, so Banques, listed after two Organisation
        // sections, still appears under the one Paie header with the other Paie sections. Group
        // names are matched as plain strings, so any spelling difference creates a separate group.
        SectionsView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(ParameterSection.Group)));
        // Set on the field, not the property, so no notification is raised during construction.
        // The profile page is still not built until CurrentPage is first read.
        _selectedSection = Sections[0];
    }

    /// <summary>
    /// Ouvre directement une rubrique du paramétrage par son titre — ex. Show(ParametersViewModel.LegalSection).
    /// Un titre inconnu n'ouvre rien.
    /// </summary>
    public void Show(string title)
    {
        // Example: Show(LegalSection) finds the Législation entry and selects it, while
        // Show("Legal") matches nothing and leaves the current selection in place. If two titles
        // were equal, the first in list order would win.
        var section = Sections.FirstOrDefault(s => s.Title == title);
        if (section is not null) SelectedSection = section;
    }

    public string Caption => "Paie";
    public string Title => "Paramétrage";

    public IReadOnlyList<ParameterSection> Sections { get; }

    public ICollectionView SectionsView { get; }

    public ParameterSection SelectedSection
    {
        get => _selectedSection;
        set
        {
            // Null is ignored, so a sidebar binding that clears its selection keeps the current
            // page shown. Selecting the same instance again returns early and raises nothing.
            if (value is null || ReferenceEquals(_selectedSection, value)) return;
            _selectedSection = value;
            OnPropertyChanged();
            // CurrentPage has no backing field and depends only on SelectedSection, so it has to
            // be announced here. When the view reads it again, a section opened for the first time
            // creates its page and executes its RefreshCommand.
            OnPropertyChanged(nameof(CurrentPage));
        }
    }

    public IParameterPage CurrentPage => SelectedSection.Page;

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}

/// <summary>
/// Liste des profils de paie : base de calcul et options d'un groupe de salariés.
/// </summary>
public sealed class ProfileListViewModel(IParametersService service, INotificationService notifications,
    ClientAccess access) : EditableListViewModel<ProfileRow>(notifications, access)
{
    public override string Title => "Profils de paie";
    public override string Subtitle => "Base de calcul (jours par mois, heures par jour) et options d'un groupe de salariés (cadres, ouvriers…) ; « À l'heure » paie les heures travaillées au taux horaire de la fiche. Le profil par défaut est proposé sur les nouveaux contrats.";

    protected override ProfileRow CreateRow() => new() { IsDirty = true };

    protected override async Task<IEnumerable<ProfileRow>> LoadRowsAsync() =>
        (await service.GetProfilesAsync()).Select(ProfileRow.From);

    protected override string? Check(ProfileRow row)
    {
        if (string.IsNullOrWhiteSpace(row.Name)) return "Chaque profil doit avoir un nom.";
        // Both values must be strictly positive: a profile with 26 days and 0 hours fails here,
        // and the message names the profile.
        if (row.DaysPerMonth <= 0 || row.HoursPerDay <= 0) return $"« {row.Name} » : saisissez les jours par mois et les heures par jour.";
        return null;
    }

    protected override async Task SaveRowAsync(ProfileRow row)
    {
        // Copies the identifier returned by the service back onto the row. DeleteRowAsync reads
        // Id.Value, which throws on a row whose Id is still null.
        var dto = await service.SaveProfileAsync(row.ToCommand());
        row.Id = dto.Id;
    }

    protected override async Task<bool> DeleteRowAsync(ProfileRow row)
    {
        // Success is reported by returning true once the awaited call completes; a failure from
        // the service reaches the caller as an exception, not as false.
        await service.DeleteProfileAsync(row.Id!.Value);
        return true;
    }

    protected override string Describe(ProfileRow row) => row.Name;
}

/// <summary>
/// Indemnités et primes ajoutées aux bulletins. « Initialiser » complète la liste avec les primes et
/// indemnités usuelles qui n'y figurent pas encore.
/// </summary>
public sealed class EarningListViewModel(IParametersService service, INotificationService notifications,
    ClientAccess access) : EditableListViewModel<EarningRow>(notifications, access)
{
    private ICommand? _initializeCommand;

    /// <summary>
    /// Created on first read and cached afterwards. It can execute only while CanModify is true,
    /// and the async lambda lets the command return while InitializeAsync runs.
    /// </summary>
    public ICommand InitializeCommand =>
        _initializeCommand ??= new RelayCommand(async _ => await InitializeAsync(), _ => CanModify);

    public override string Title => "Indemnités et primes";
    public override string Subtitle => "Rubriques ajoutées aux bulletins. Régime « Partiel » : seule la part au-dessus du plafond mensuel est imposable (ou soumise à cotisations).";

    protected override EarningRow CreateRow() => new() { IsDirty = true };

    protected override async Task<IEnumerable<EarningRow>> LoadRowsAsync() =>
        (await service.GetEarningsAsync(false)).Select(EarningRow.From);

    protected override string? Check(EarningRow row) =>
        string.IsNullOrWhiteSpace(row.Code) || string.IsNullOrWhiteSpace(row.Label)
            ? "Chaque rubrique doit avoir un code et un libellé." : null;

    protected override async Task SaveRowAsync(EarningRow row)
    {
        var dto = await service.SaveEarningAsync(row.ToCommand());
        row.Id = dto.Id;
    }

    /// <summary>
    /// Unlike profiles and holidays, the service's own boolean result is handed to the base class.
    /// </summary>
    protected override Task<bool> DeleteRowAsync(EarningRow row) => service.DeleteEarningAsync(row.Id!.Value);

    protected override string Describe(EarningRow row) => row.Label;

    private async Task InitializeAsync()
    {
        // Initialization is refused while edits are pending; on success the list is reloaded
        // through RefreshCommand afterwards.
        if (HasChanges) { Notifications.Warning("Enregistrez d'abord les modifications en cours.", Title); return; }
        try
        {
            var added = await service.InitializeEarningsAsync();
            // The service returns the number of entries added. For example, 0 gives the
            // already-complete message, while 3 gives « 3 rubrique(s) ajoutée(s) » with a reminder
            // to check the regime and ceilings.
            Notifications.Success(added == 0
                ? "Toutes les primes et indemnités usuelles figurent déjà dans la liste."
                : $"{added} rubrique(s) ajoutée(s). Vérifiez le régime et les plafonds de chacune.", Title);
            RefreshCommand.Execute(null);
        }
        catch (Exception ex)
        {
            // GetBaseException reports the innermost exception's message, and the list is not
            // reloaded on this path.
            Notifications.Error("Les rubriques n'ont pas pu être chargées : " + ex.GetBaseException().Message, Title);
        }
    }
}

/// <summary>
/// Organismes sociaux (mutuelle, retraite complémentaire…) : un montant fixe l'emporte sur un
/// taux, et les comptes servent au journal comptable.
/// </summary>
public sealed class FundListViewModel(IParametersService service, INotificationService notifications,
    ClientAccess access) : EditableListViewModel<FundRow>(notifications, access)
{
    public override string Title => "Organismes sociaux";
    public override string Subtitle => "Mutuelle, retraite complémentaire… Un montant fixe l'emporte sur un taux. Les comptes servent au journal comptable.";

    protected override FundRow CreateRow() => new() { IsDirty = true };

    protected override async Task<IEnumerable<FundRow>> LoadRowsAsync() =>
        (await service.GetFundsAsync(false)).Select(FundRow.From);

    /// <summary>
    /// Only code and label are required here; rates, fixed amounts and accounts are not checked, so
    /// a fund with neither a rate nor an amount passes.
    /// </summary>
    protected override string? Check(FundRow row) =>
        string.IsNullOrWhiteSpace(row.Code) || string.IsNullOrWhiteSpace(row.Label)
            ? "Chaque organisme doit avoir un code et un libellé." : null;

    protected override async Task SaveRowAsync(FundRow row)
    {
        var dto = await service.SaveFundAsync(row.ToCommand());
        row.Id = dto.Id;
    }

    /// <summary>
    /// Passes the service's boolean through, as for earnings, and needs a saved Id in the same way.
    /// </summary>
    protected override Task<bool> DeleteRowAsync(FundRow row) => service.DeleteFundAsync(row.Id!.Value);

    protected override string Describe(FundRow row) => row.Label;
}

/// <summary>
/// Jours fériés et fermetures de l'entreprise. « Initialiser » ajoute les jours fériés de l'exercice ;
/// les fêtes religieuses suivent le calendrier lunaire et leurs dates sont à vérifier.
/// </summary>
public sealed class HolidayListViewModel(IParametersService service, INotificationService notifications,
    ClientAccess access) : EditableListViewModel<HolidayRow>(notifications, access)
{
    private ICommand? _initializeCommand;

    public ICommand InitializeCommand =>
        _initializeCommand ??= new RelayCommand(async _ => await InitializeAsync(), _ => CanModify);

    public override string Title => "Jours fériés";
    public override string Subtitle => "Jours fériés et fermetures de l'entreprise : ils ne sont pas comptés comme jours d'absence. Une ligne peut couvrir plusieurs jours.";

    /// <summary>
    /// A new holiday defaults to a single day, today, so the date tests in Check pass until the
    /// user changes the dates.
    /// </summary>
    protected override HolidayRow CreateRow() => new()
    {
        StartDate = DateTime.Today,
        EndDate = DateTime.Today,
        IsDirty = true
    };

    protected override async Task<IEnumerable<HolidayRow>> LoadRowsAsync() =>
        (await service.GetPublicHolidaysAsync()).OrderBy(h => h.StartDate).Select(HolidayRow.From);

    protected override string? Check(HolidayRow row)
    {
        if (string.IsNullOrWhiteSpace(row.Label)) return "Chaque jour férié doit avoir un libellé.";
        // The start date is required. The end date is optional and is checked only when present: 1
        // to 3 January passes, 3 to 1 January is rejected with the label named, and an empty end
        // passes.
        if (row.StartDate is not { } start) return $"« {row.Label} » : saisissez la date.";
        if (row.EndDate is { } end && end < start) return $"« {row.Label} » : la fin est avant le début.";
        return null;
    }

    protected override async Task SaveRowAsync(HolidayRow row)
    {
        var dto = await service.SavePublicHolidayAsync(row.ToCommand());
        row.Id = dto.Id;
    }

    protected override async Task<bool> DeleteRowAsync(HolidayRow row)
    {
        await service.DeletePublicHolidayAsync(row.Id!.Value);
        return true;
    }

    protected override string Describe(HolidayRow row) => row.Label;

    private async Task InitializeAsync()
    {
        if (HasChanges) { Notifications.Warning("Enregistrez d'abord les modifications en cours.", Title); return; }
        try
        {
            // No year is passed from here, so the service chooses the period; a zero count means
            // nothing was added.
            var added = await service.InitializeHolidaysAsync();
            Notifications.Success(added == 0
                ? "Tous les jours fériés de l'exercice figurent déjà dans la liste."
                : $"{added} jour(s) férié(s) ajouté(s). Les fêtes religieuses suivent le calendrier lunaire : vérifiez leurs dates avec l'avis officiel.", Title);
            // On success the list is reloaded to show the added days. On failure only the
            // innermost exception message is shown and nothing is reloaded.
            RefreshCommand.Execute(null);
        }
        catch (Exception ex)
        {
            Notifications.Error("Les jours fériés n'ont pas pu être initialisés : " + ex.GetBaseException().Message, Title);
        }
    }
}
