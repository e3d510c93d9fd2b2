/*
 * Runs the main window: it keeps the tab strip, the favorite shortcuts, the status-bar summaries
 * and the menu commands for the open company. Menu names go through CanOpenMenu and then OpenMenu,
 * which either runs an action (logs, about, database backup or restore, password, licence,
 * connection, updates) or opens a list view from the _views catalog as a tab keyed by its title.
 * Record cards go through OpenCard, which keys each tab by kind and id and wires the card view
 * model's Saved, Deleted and CloseRequested events to that tab. Company operations (switch,
 * create, delete, restore) and sign-out first call CloseTabsAsync, which may be refused. After a
 * switch, ShowCompany and RefreshSummariesAsync rebuild the title, the summaries and the legal
 * warning, and that warning is then passed to the home dashboard.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Security;
using QuadaNex.Client.Wpf.Coordinators;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Diagnostics;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Mcp;
using QuadaNex.Client.Wpf.Services.Navigation;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Client.Wpf.Services.Printing;
using QuadaNex.Client.Wpf.ViewModels.DashboardCharts;
using QuadaNex.Client.Wpf.ViewModels.Parameters;
using QuadaNex.Client.Wpf.Views;
using QuadaNex.Client.Wpf.Views.Mcp;
using QuadaNex.Client.Wpf.Views.Parameters;
using QuadaNex.Domain.Enums;
using Smartmill.Sdk.Wpf.Utils;
using Smartmill.Sdk.Wpf.Utils.Extensions;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// ViewModel de la fenêtre principale : onglets, raccourcis favoris et menus.
/// </summary>
public class AppViewModel : ViewModelBase
{
    /// <summary>
    /// Window title when no company is open; ShowCompany appends the company name after a dash when
    /// one is open.
    /// </summary>
    private const string AppName = "Smart-mill Nova";
    /// <summary>
    /// Tab key of the home tab: the SelectedTab setter reloads the dashboard when this key is
    /// selected, and CloseTabsAsync selects it again after closing the other tabs.
    /// </summary>
    private const string HomeTabKey = "Home";

    /// <summary>
    /// Libellé (titre et clé d'onglet), fabrique et icône d'une vue générique de liste.
    /// </summary>
    private record ViewDescriptor(string Title, Func<UserControl> Factory, string? IconPath = null);

    /// <summary>
    /// Resolves services at the moment a command runs; view models are built with
    /// ActivatorUtilities.CreateInstance, which creates a new instance on every call and fills the
    /// remaining constructor parameters from this provider.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    private readonly IWorkspaceService _workspace;
    private readonly INotificationService _notifications;
    /// <summary>
    /// Rights of the signed-in account; every CanExecute predicate and CanOpenMenu read it, so
    /// commands and menus follow the account's modules and its admin flag.
    /// </summary>
    private readonly ClientAccess _access;
    /// <summary>
    /// Case-insensitive catalog of list views by menu name, built once in the constructor; it must
    /// exist before ApplyNavigation runs, because FavoriteCandidates enumerates it.
    /// </summary>
    private readonly Dictionary<string, ViewDescriptor> _views;
    private DynamicTabItem? _selectedTab;

    /// <summary>
    /// Every open tab, home included; the home tab is added with canClose false, so CloseTabsAsync
    /// and CloseTabsCommand never close it.
    /// </summary>
    public ObservableCollection<DynamicTabItem> Tabs { get; }

    public HomeDashboard Dashboard { get; }

    public RelayCommand RefreshHomeCommand { get; }
    public RelayCommand CustomizeFavoritesCommand { get; }

    /// <summary>
    /// Shortcuts for the open company; ApplyNavigation clears and refills this collection rather
    /// than editing single items, so its order always matches the stored preference order.
    /// </summary>
    public ObservableCollection<FavoriteShortcut> Favorites { get; } = [];

    public DynamicTabItem? SelectedTab
    {
        get => _selectedTab;
        set
        {
            // The field is written before the notification so that bindings read the new tab.
            _selectedTab = value;
            RaisePropertyChanged(nameof(SelectedTab), false);

            // Every time the home tab becomes selected, the dashboard reloads with the current
            // legal warning; the load is discarded rather than awaited, so the setter returns at
            // once.
            if (value?.TabKey == HomeTabKey && Dashboard is not null)
            {
                _ = Dashboard.LoadAsync(LegalWarning);
            }
        }
    }

    /// <summary>
    /// Order matters here: services and Busy are resolved first, _views is built before
    /// ApplyNavigation reads it, and Dashboard exists before SelectedTab is set to the home tab.
    /// </summary>
    public AppViewModel(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        _workspace = serviceProvider.GetRequiredService<IWorkspaceService>();
        _notifications = serviceProvider.GetRequiredService<INotificationService>();
        _access = serviceProvider.GetRequiredService<ClientAccess>();
        Busy = serviceProvider.GetRequiredService<IBusyService>();
        // Plain status text; Message is an auto-property, so this assignment raises no change
        // notification.
        Message = "Prêt";

        Tabs = [];
        _views = BuildViews();
        Dashboard = new HomeDashboard(serviceProvider);
        // Reloads the dashboard with the last computed LegalWarning; it does not recompute that
        // warning, which only RefreshSummariesAsync does.
        RefreshHomeCommand = new(async _ => await Dashboard.LoadAsync(LegalWarning));
        OpenCommand = new(OpenMenu, CanOpenMenu);
        // The command parameter is the statement kind and must be a string, because of the cast;
        // the predicate also disables it while the busy indicator is on, and RunStatementAsync
        // checks that again.
        StatementCommand = new(
            async kind => await RunStatementAsync((string)kind!),
            _ => !Busy.IsBusy && _access.Can(SecurityModule.Payroll, AccessRight.Read));
        // The declaration-related dialogs share one rule: they need read access to the
        // Declarations module and an open company, so they stay disabled until a company is
        // loaded.
        IncomeTaxDeclarationCommand = new(_ => ShowIncomeTaxDeclaration(), _ =>
            _access.Can(SecurityModule.Declarations, AccessRight.Read) && _workspace.CurrentCompany is not null);
        IncomeTaxPaymentsCommand = new(_ => ShowIncomeTaxPayments(), _ =>
            _access.Can(SecurityModule.Declarations, AccessRight.Read) && _workspace.CurrentCompany is not null);
        BeneficiariesCommand = new(_ => ShowBeneficiaries(), _ =>
            _access.Can(SecurityModule.Declarations, AccessRight.Read) && _workspace.CurrentCompany is not null);
        CimrCommand = new(_ => ShowCimr(), _ =>
            _access.Can(SecurityModule.Declarations, AccessRight.Read) && _workspace.CurrentCompany is not null);
        DamancomCommand = new(_ => ShowDamancom(), _ =>
            _access.Can(SecurityModule.Declarations, AccessRight.Read) && _workspace.CurrentCompany is not null);
        // Legacy migration needs the admin flag rather than a module right, and also needs an open
        // company, since the dialog receives the workspace.
        LegacyMigrationCommand = new(_ => ShowLegacyMigration(), _ =>
            _access.IsAdmin && _workspace.CurrentCompany is not null);
        AccountingJournalCommand = new(_ => ShowAccountingJournal(), _ =>
            _access.Can(SecurityModule.Declarations, AccessRight.Read) && _workspace.CurrentCompany is not null);
        SalarySimulationCommand = new(_ => ShowSalarySimulation(), _ =>
            _access.Can(SecurityModule.Employees, AccessRight.Read) && _workspace.CurrentCompany is not null);
        LeaveBalancesCommand = new(_ => ShowLeaveBalances(), _ =>
            _access.Can(SecurityModule.Payroll, AccessRight.Read) && _workspace.CurrentCompany is not null);
        // The mail, MCP, change-company, sign-out and quit commands get no CanExecute predicate.
        MailSettingsCommand = new(_ => _serviceProvider.GetRequiredService<IMailCoordinator>().EditSettings(Owner));
        McpSettingsCommand = new(_ => ShowMcpSettings());
        CompanyProfileCommand = new(_ => ShowCompanyProfile(), _ => _access.IsAdmin && _workspace.CurrentCompany is not null);
        // Backing up or deleting acts on the open company, so both need one; restore and new
        // company only need admin, because they can run with no company open and then open the
        // result.
        BackUpCompanyCommand = new(async _ => await BackUpCompanyAsync(),
            _ => _access.IsAdmin && _workspace.CurrentCompany is not null);
        RestoreCompanyCommand = new(async _ => await RestoreCompanyAsync(), _ => _access.IsAdmin);
        NewCompanyCommand = new(async _ => await NewCompanyAsync(), _ => _access.IsAdmin);
        DeleteCompanyCommand = new(async _ => await DeleteCompanyAsync(),
            _ => _access.IsAdmin && _workspace.CurrentCompany is not null);
        ChangeCompanyCommand = new(async _ => await ChangeCompanyAsync());
        // Enabled only while at least one tab other than home is closable.
        CloseTabsCommand = new(async _ => await CloseTabsAsync(), _ => Tabs.Any(t => t.CanClose));
        SignOutCommand = new(async _ => await SignOutAsync());
        QuitCommand = new(_ => Owner?.Close());
        // Closing a single tab asks about unsaved changes, unlike CloseTabsAsync, which closes
        // without that question after its own confirmation.
        CloseCurrentTabCommand = new(async _ => await SelectedTab!.Close(askForSave: true), _ => SelectedTab?.CanClose == true);
        CustomizeFavoritesCommand = new(_ => CustomizeFavorites());

        // Favorites are stored per company, so they are loaded for the company open at start-up
        // and reloaded in the handler below each time the workspace reports a change of company.
        ApplyNavigation(NavigationStore.Load(CurrentCompanyId));
        // On each company change the favorites, the title and summary, and the exercise and
        // legal-warning lines are rebuilt; the refresh is discarded rather than awaited.
        _workspace.CurrentCompanyChanged += (_, _) =>
        {
            ApplyNavigation(NavigationStore.Load(CurrentCompanyId));
            ShowCompany();
            _ = RefreshSummariesAsync();
        };

        // The home view binds to this view model directly; it is added with canClose false and
        // with HomeTabKey as its key, so later lookups by that key find it.
        var home = DynamicTabHelper.AddOrSelect(Tabs, new HomeView { DataContext = this }, "Accueil", HomeTabKey,
            canClose: false, iconPath: IconPath("Home_Icon.png"));
        // Setting SelectedTab here also triggers the first dashboard load, through the setter.
        SelectedTab = home;
        ShowCompany();
        _ = RefreshSummariesAsync();
    }

    /// <summary>
    /// Catalogue des vues génériques : libellé de menu, d'onglet de navigation et de
    /// raccourci favori, pour une même vue.
    /// </summary>
    private Dictionary<string, ViewDescriptor> BuildViews() => new(StringComparer.OrdinalIgnoreCase)
    {
        ["Employees"] = new("Salariés", CreateEmployeeList, IconPath("Employees_Icon.png")),
        ["Alerts"] = new("Alertes du personnel", CreateAlertList, IconPath("Calendar_Icon.png")),
        ["Payslips"] = new("Bulletins de paie", CreatePayslipList, IconPath("Bills_Icon.png")),
        ["Absences"] = new("Absences", () => new AbsenceListView(ActivatorUtilities.CreateInstance<AbsenceListViewModel>(_serviceProvider)), IconPath("Calendar_Icon.png")),
        ["Loans"] = new("Prêts et avances", () => new LoanListView(ActivatorUtilities.CreateInstance<LoanListViewModel>(_serviceProvider)), IconPath("Icon_Loan.png")),
        ["HomeLoans"] = new("Crédit logement", () => new HomeLoanListView(ActivatorUtilities.CreateInstance<HomeLoanListViewModel>(_serviceProvider)), IconPath("Icon_Home_Loan.png")),
        ["Exercices"] = new("Exercices", CreateExerciceList, IconPath("Folder_Icon.png")),
        ["DashboardCharts"] = new("Tableau de bord", () => new DashboardChartsView(ActivatorUtilities.CreateInstance<DashboardChartsViewModel>(_serviceProvider)), IconPath("Icon_Dashboard.png")),
        ["UserList"] = new("Utilisateurs", () => new AccountManagementView(ActivatorUtilities.CreateInstance<AccountManagementViewModel>(_serviceProvider)), IconPath("Icon_Users.png")),
        ["AuditLog"] = new("Journal d'audit", () => new AuditLogView(ActivatorUtilities.CreateInstance<AuditLogViewModel>(_serviceProvider)), IconPath("History_Icon.png")),
        ["Parameters"] = new("Paramétrage", () => new ParametersView(ActivatorUtilities.CreateInstance<ParametersViewModel>(_serviceProvider)), IconPath("Gestion_Icon.png")),
    };

    /// <summary>
    /// Favorites used when the stored preferences hold no list; ApplyNavigation keeps this order
    /// and drops the entries the account cannot open.
    /// </summary>
    private static readonly string[] DefaultFavorites =
        ["Payslips", "Employees", "Absences", "Loans", "HomeLoans", "Exercices", "Parameters"];

    /// <summary>
    /// Chemin relatif d'une icône embarquée dans l'application (Icons/*.png).
    /// </summary>
    private static string IconPath(string fileName) => $"/{AssemblyName};component/Icons/{fileName}";

    /// <summary>
    /// Assembly name used in the icon pack URIs, so an icon path reads
    /// "/{assembly};component/Icons/Home_Icon.png".
    /// </summary>
    private static string AssemblyName => System.Reflection.Assembly.GetExecutingAssembly().GetName().Name!;

    /// <summary>
    /// Null when no company is open; passed to NavigationStore so each company keeps its own
    /// favorites.
    /// </summary>
    private Guid? CurrentCompanyId => _workspace.CurrentCompany?.Id;

    /// <summary>
    /// Builds the shortcuts the account may pick: the views CanOpenMenu allows, with duplicate
    /// titles collapsed to the first one met, sorted by title in the current culture and ignoring
    /// case.
    /// </summary>
    private IReadOnlyList<FavoriteShortcut> FavoriteCandidates()
    {
        return _views
            .Where(view => CanOpenMenu(view.Key))
            .Select(view => new FavoriteShortcut(view.Key, view.Value.Title))
            .DistinctBy(view => view.Title)
            .OrderBy(view => view.Title, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    private void ApplyNavigation(NavigationPreferences preferences)
    {
        // Candidates are keyed by view name, ignoring case, so stored names match whatever their
        // casing; the keys are unique because _views is itself case-insensitive.
        var candidates = FavoriteCandidates().ToDictionary(view => view.ViewName, StringComparer.OrdinalIgnoreCase);
        Favorites.Clear();
        // A null preference list falls back to the defaults; a name that is unknown or not allowed
        // is skipped. For example, an account without Payroll read access drops Payslips,
        // Absences, Loans and HomeLoans from the defaults, which leaves Employees, Exercices and
        // Parameters if their own rights allow them.
        foreach (var name in preferences.Favorites ?? DefaultFavorites)
        {
            if (candidates.TryGetValue(name, out var view))
            {
                Favorites.Add(view);
            }
        }
    }

    private void CustomizeFavorites()
    {
        // The picker offers only the allowed views and starts from the current favorites in their
        // current order.
        var candidates = FavoriteCandidates();
        var selected = new List<string>();
        selected.AddRange(Favorites.Select(f => f.ViewName));
        var window = new FavoritesWindow(candidates, selected) { Owner = Owner };
        if (window.ShowDialog() == true)
        {
            // Only an accepted dialog stores the new list for the open company; the preferences
            // that SetFavorites returns are applied at once, so the shortcuts and the store stay
            // aligned.
            ApplyNavigation(NavigationStore.SetFavorites(CurrentCompanyId, window.Selected));
        }
    }

    public RelayCommand OpenCommand { get; }
    public RelayCommand StatementCommand { get; }
    public RelayCommand IncomeTaxDeclarationCommand { get; }
    public RelayCommand IncomeTaxPaymentsCommand { get; }
    public RelayCommand BeneficiariesCommand { get; }
    public RelayCommand CimrCommand { get; }
    public RelayCommand DamancomCommand { get; }
    public RelayCommand LegacyMigrationCommand { get; }
    public RelayCommand AccountingJournalCommand { get; }
    public RelayCommand SalarySimulationCommand { get; }
    public RelayCommand LeaveBalancesCommand { get; }
    public RelayCommand MailSettingsCommand { get; }
    public RelayCommand McpSettingsCommand { get; }
    public RelayCommand CompanyProfileCommand { get; }
    public RelayCommand BackUpCompanyCommand { get; }
    public RelayCommand RestoreCompanyCommand { get; }
    public RelayCommand NewCompanyCommand { get; }
    public RelayCommand DeleteCompanyCommand { get; }
    public RelayCommand ChangeCompanyCommand { get; }
    public RelayCommand CloseTabsCommand { get; }
    public RelayCommand SignOutCommand { get; }
    public RelayCommand QuitCommand { get; }
    public RelayCommand CloseCurrentTabCommand { get; }

    /// <summary>L'utilisateur se déconnecte : la fenêtre affiche de nouveau la connexion.</summary>
    public event EventHandler? SignOutRequested;

    /// <summary>
    /// Null when no draft legal parameters apply today; set only by RefreshSummariesAsync.
    /// </summary>
    private string? _legalWarning;

    private string _title = AppName;
    /// <summary>
    /// Placeholder until ShowCompany runs.
    /// </summary>
    private string _companySummary = "Aucun dossier ouvert";
    /// <summary>
    /// Placeholder until RefreshSummariesAsync succeeds, and shown again when loading the exercises
    /// fails.
    /// </summary>
    private string _exerciceSummary = "Exercice";

    /// <summary>Titre de la fenêtre : nom de l'application et du dossier ouvert.</summary>
    public string Title
    {
        get => _title;
        private set
        {
            _title = value;
            RaisePropertyChanged(nameof(Title), true);
        }
    }

    /// <summary>
    /// Status-bar company line, written only by ShowCompany.
    /// </summary>
    public string CompanySummary
    {
        get => _companySummary;
        private set
        {
            _companySummary = value;
            RaisePropertyChanged(nameof(CompanySummary), true);
        }
    }

    /// <summary>
    /// Status-bar exercise line, written only by RefreshSummariesAsync.
    /// </summary>
    public string ExerciceSummary
    {
        get => _exerciceSummary;
        private set
        {
            _exerciceSummary = value;
            RaisePropertyChanged(nameof(ExerciceSummary), true);
        }
    }

    /// <summary>
    /// Avertissement juridique affiché dans la fenêtre (ex. paramètres légaux non validés),
    /// null s'il n'y a rien à signaler.
    /// </summary>
    public string? LegalWarning
    {
        get => _legalWarning;
        private set
        {
            _legalWarning = value;
            // HasLegalWarning is computed from LegalWarning, so it is announced here as well, or
            // bindings to it would keep the old value.
            RaisePropertyChanged(nameof(LegalWarning), true);
            RaisePropertyChanged(nameof(HasLegalWarning), true);
        }
    }

    /// <summary>Exécute un travail en affichant l'indicateur d'occupation.</summary>
    private async Task<T> WithBusyAsync<T>(string message, Func<Task<T>> work)
    {
        // The busy scope is disposed only after the awaited work ends, so the indicator stays on
        // for the whole task and is released even when the work throws.
        using var _ = Busy.Begin(message);
        return await work();
    }

    /// <summary>Indicateur d'occupation exposé à la vue.</summary>
    public IBusyService Busy { get; }

    public bool HasLegalWarning => LegalWarning is not null;

    /// <summary>
    /// IsLoading, HasModal and Message are plain auto-properties: assigning them raises no change
    /// notification.
    /// </summary>
    public Visibility IsLoading { get; set; } = Visibility.Collapsed;

    public Visibility HasModal { get; set; } = Visibility.Collapsed;

    public string Message { get; set; }

    /// <summary>Identifiant affiché sur la barre d'état après la connexion.</summary>
    public string ConnectedUser => _access.Account?.DisplayName ?? string.Empty;

    /// <summary>
    /// Finds the open window whose DataContext is this view model; it is null while no such window
    /// exists, for example before the main window is bound.
    /// </summary>
    private Window? Owner => System.Windows.Application.Current?.Windows
        .OfType<Window>()
        .FirstOrDefault(w => ReferenceEquals(w.DataContext, this));

    /// <summary>
    /// Rights check for a menu name: the informational entries are always allowed, the database
    /// backup and restore entries need admin plus a registered IDatabaseBackupService, the list
    /// views need read access to their module, and any other name, null included, needs admin; for
    /// instance, "UserList" and "AuditLog" are admin only.
    /// </summary>
    private bool CanOpenMenu(object? parameter) => (parameter as string) switch
    {
        "Logs" or "About" or "Updates" or "License" or "Connection" or "Password" => true,
        "Restore" or "BackUp" => _access.IsAdmin && _serviceProvider.GetService<IDatabaseBackupService>() is not null,
        "Alerts" or "Employees" => _access.Can(SecurityModule.Employees, AccessRight.Read),
        "Loans" or "Payslips" or "Absences" or "HomeLoans" => _access.Can(SecurityModule.Payroll, AccessRight.Read),
        "Parameters" or "Exercices" => _access.Can(SecurityModule.Parameters, AccessRight.Read),
        "DashboardCharts" => _access.Can(SecurityModule.Declarations, AccessRight.Read),
        _ => _access.IsAdmin,
    };

    private void OpenMenu(object? parameter)
    {
        // The rights check comes first, so even a command invoked while disabled does nothing
        // without access.
        if (!CanOpenMenu(parameter))
        {
            return;
        }

        var name = parameter as string;
        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }

        // The menu names below are actions rather than views and return before the catalog lookup.
        if (name == "Logs")
        {
            AppLogging.OpenFolder();
            return;
        }

        if (name == "About")
        {
            ShowAbout();
            return;
        }

        if (name is "BackUp" or "Restore")
        {
            // Resolved with GetRequiredService here, because CanOpenMenu has already confirmed the
            // service is registered.
            var backups = _serviceProvider.GetRequiredService<IDatabaseBackupService>();
            if (name == "BackUp")
            {
                // Backup and restore run without being awaited, so the menu handler returns while
                // their dialogs and work continue.
                _ = BackUpAsync(backups);
            }
            else
            {
                _ = RestoreAsync(backups);
            }

            return;
        }

        if (name == "Password")
        {
            new ChangePasswordWindow(_serviceProvider.GetRequiredService<IAccountService>()) { Owner = Owner }.ShowDialog();
            return;
        }

        if (name == "License")
        {
            new LicenseWindow(_serviceProvider.GetRequiredService<LicenseCoordinator>(), _access.IsAdmin) { Owner = Owner }.ShowDialog();
            return;
        }

        if (name == "Connection")
        {
            EditConnection();
            return;
        }

        if (name == "Updates")
        {
            // Passes true and the main window to the update check; the returned task is not
            // awaited.
            _serviceProvider.GetRequiredService<UpdateCoordinator>().CheckAsync(true, Owner);
            return;
        }

        // A name that is not in the catalog is ignored.
        if (!_views.TryGetValue(name, out var descriptor))
        {
            return;
        }

        // List tabs are keyed by their title, so a second request for, say, "Payslips" selects the
        // existing "Bulletins de paie" tab instead of building a new view.
        if (Tabs.FirstOrDefault(t => t.TabKey == descriptor.Title) is { } existing)
        {
            SelectedTab = existing;
            return;
        }

        // The view is built only when no tab exists yet, and the title is used both as the caption
        // and as the key that the check above looks for.
        SelectedTab = DynamicTabHelper.AddOrSelect(Tabs, descriptor.Factory(), descriptor.Title, descriptor.Title,
            canClose: true, iconPath: descriptor.IconPath);
    }

    /// <summary>Ouvre la liste des bulletins et y lance l'état demandé.</summary>
    private async Task RunStatementAsync(string kind)
    {
        // Guards against a second statement starting while one is running; the command predicate
        // alone does not prevent a call made in the meantime.
        if (Busy.IsBusy)
        {
            return;
        }

        // The busy scope spans opening the list and the statement run, and is released when the
        // method returns.
        using var busy = Busy.Begin("Préparation de l'état…");
        // Opens or selects the payslip list; if the account cannot open it, SelectedTab keeps its
        // old value and the pattern match below fails, so no statement runs.
        OpenMenu("Payslips");
        if (SelectedTab?.Content is PayslipListView { DataContext: PayslipListViewModel payslips })
        {
            await payslips.RunStatementAsync(kind);
        }
    }

    private void ShowIncomeTaxDeclaration()
    {
        // Each dialog method builds a new view model from services resolved at call time and shows
        // the dialog modally, owned by the main window; ShowDialog blocks until the user closes
        // it.
        new IncomeTaxDeclarationDialog(new IncomeTaxDeclarationViewModel(
                _serviceProvider.GetRequiredService<IExerciceService>(),
                _serviceProvider.GetRequiredService<IDeclarationService>()), _notifications)
            { Owner = Owner }.ShowDialog();
    }

    private void ShowIncomeTaxPayments()
    {
        new IncomeTaxPaymentsDialog(new IncomeTaxPaymentsViewModel(
                _serviceProvider.GetRequiredService<IExerciceService>(),
                _serviceProvider.GetRequiredService<IDeclarationService>(),
                _notifications))
            { Owner = Owner }.ShowDialog();
    }

    private void ShowBeneficiaries()
    {
        new ExerciceBeneficiariesDialog(new ExerciceBeneficiariesViewModel(
                _serviceProvider.GetRequiredService<IExerciceService>(),
                _serviceProvider.GetRequiredService<IEmployeeService>(),
                _serviceProvider.GetRequiredService<IDeclarationService>(),
                _notifications))
            { Owner = Owner }.ShowDialog();
    }

    private void ShowCimr()
    {
        new CimrDialog(new CimrViewModel(_serviceProvider.GetRequiredService<IDeclarationService>()), _notifications)
            { Owner = Owner }.ShowDialog();
    }

    private void ShowDamancom()
    {
        new DamancomDialog(new DamancomViewModel(_serviceProvider.GetRequiredService<IDeclarationService>()), _notifications)
            { Owner = Owner }.ShowDialog();
    }

    private void ShowLegacyMigration()
    {
        new LegacyMigrationDialog(new LegacyMigrationViewModel(
                _workspace,
                _serviceProvider.GetRequiredService<IParametersService>(),
                _serviceProvider.GetRequiredService<IEmployeeService>(),
                _serviceProvider.GetRequiredService<IExerciceService>(),
                _serviceProvider.GetRequiredService<IPayslipService>(),
                _serviceProvider.GetRequiredService<IAbsenceService>(),
                _serviceProvider.GetRequiredService<ILoanService>(),
                _serviceProvider.GetRequiredService<IHomeLoanService>()))
            { Owner = Owner }.ShowDialog();
        // Runs once the modal dialog has closed, so the exercise line and legal warning reflect
        // whatever the dialog changed.
        _ = RefreshSummariesAsync();
    }

    private void ShowAccountingJournal()
    {
        new AccountingJournalDialog(new AccountingJournalViewModel(
                _serviceProvider.GetRequiredService<IExerciceService>(),
                _serviceProvider.GetRequiredService<IPayslipService>()), _notifications)
            { Owner = Owner }.ShowDialog();
    }

    private void ShowMcpSettings()
    {
        // A connection string is passed only in local mode or when no settings are saved (Load
        // returning null or a null Mode); in remote mode the dialog gets null.
        var connectionString = ConnectionSettings.Load()?.Mode is null or ClientMode.Local
            ? _serviceProvider.GetRequiredService<IConfiguration>().GetConnectionString("QuadaNex")
            : null;
        // The dialog receives the open company's code, null when none is open, the connection
        // string computed above and a config path from McpConfiguration.
        new McpSettingsWindow(_workspace.CurrentCompany?.Code, connectionString, McpConfiguration.ClaudeDesktopConfigPath(), null)
            { Owner = Owner }.ShowDialog();
    }

    private void ShowSalarySimulation()
    {
        // The simulation starts from the anonymous seed rather than from a chosen employee.
        new SalarySimulationDialog(new SalarySimulationViewModel(
                _serviceProvider.GetRequiredService<IEmployeeService>(),
                _serviceProvider.GetRequiredService<IParametersService>(),
                SalarySimulationSeed.Anonymous,
                _serviceProvider.GetRequiredService<IPrintCoordinator>()))
            { Owner = Owner }.ShowDialog();
    }

    private void ShowLeaveBalances()
    {
        new LeaveBalancesDialog(new LeaveBalancesViewModel(
                _serviceProvider.GetRequiredService<IExerciceService>(),
                _serviceProvider.GetRequiredService<IAbsenceService>()), _notifications)
            { Owner = Owner }.ShowDialog();
    }

    /// <summary>Ouvre la fiche du dossier en cours dans un onglet.</summary>
    private void ShowCompanyProfile(Action? onSaved = null)
    {
        var company = _workspace.CurrentCompany;
        // Without an open company there is no card to show, and the caller's onSaved is never
        // called.
        if (company is null)
        {
            return;
        }

        // Uses the company id, so a second request selects the open company card; after a save,
        // the title and company line are refreshed before the caller's callback runs.
        OpenCard(
            kind: "Company",
            id: company.Id,
            onSaved: () =>
            {
                ShowCompany();
                onSaved?.Invoke();
            },
            create: () =>
            {
                var viewModel = ActivatorUtilities.CreateInstance<CompanyCardViewModel>(_serviceProvider);
                return (viewModel, new CompanyCardView(viewModel));
            });
    }

    private void ShowAbout()
    {
        var company = _workspace.CurrentCompany;
        // ToString(3) keeps major.minor.build; the fallback text is shown only when the assembly
        // has no version.
        var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "0.1.0";
        // Read at the time the dialog opens, so the connection line shows the saved settings,
        // which may differ from the live session after EditConnection.
        var connection = ConnectionSettings.Load();
        (string, string)[] details =
        [
            ("Connexion", connection?.Mode == ClientMode.Remote ? "serveur " + connection.ApiBaseUrl : "base locale (ce poste)"),
            ("Dossier ouvert", company is null ? "aucun" : company.Name + " (" + company.Code + ")"),
            ("Utilisateur", ConnectedUser.Length > 0 ? ConnectedUser : "—"),
            ("Environnement", $".NET {Environment.Version} · Windows {Environment.OSVersion.Version}"),
        ];
        // The dialog also receives the log folder and the print templates folder.
        new AboutWindow(version, details, AppLogging.Folder, _serviceProvider.GetRequiredService<IPrintService>().TemplatesFolder)
            { Owner = Owner }.ShowDialog();
    }

    /// <summary>
    /// The cast gives the lambda a concrete Action type, which ActivatorUtilities needs to match
    /// the extra argument to a constructor parameter; the list calls it to refresh the summaries
    /// after changing exercises.
    /// </summary>
    private ExerciceListView CreateExerciceList() =>
        new(ActivatorUtilities.CreateInstance<ExerciceListViewModel>(_serviceProvider, (Action)(() => _ = RefreshSummariesAsync())));

    /// <summary>
    /// The list receives OpenEmployeeCard as a typed delegate, which it calls to open a card and to
    /// pass the refresh it wants done after a save.
    /// </summary>
    private EmployeeListView CreateEmployeeList() =>
        new(ActivatorUtilities.CreateInstance<EmployeeListViewModel>(
            _serviceProvider,
            (Action<EmployeeSummaryDto, Action>)OpenEmployeeCard));

    /// <summary>
    /// A null employee gives a null id, which makes OpenEmployeeCardFor start a new, empty card.
    /// </summary>
    private void OpenEmployeeCard(EmployeeSummaryDto employee, Action onSaved) =>
        OpenEmployeeCardFor(employee?.Id, onSaved);

    /// <summary>
    /// Ouvre (ou crée si <paramref name="employeeId"/> est null) la fiche d'un salarié en onglet,
    /// chargée à la demande.
    /// </summary>
    private void OpenEmployeeCardFor(Guid? employeeId, Action onSaved) => OpenCard(
        kind: "Employee",
        id: employeeId,
        onSaved: onSaved,
        create: () =>
        {
            var viewModel = ActivatorUtilities.CreateInstance<EmployeeCardViewModel>(_serviceProvider);
            // An existing employee loads in the background after the tab appears; a null id starts
            // a new record instead.
            if (employeeId is { } id)
            {
                _ = LoadEmployeeAsync(viewModel, id);
            }
            else
            {
                viewModel.StartNew();
            }

            return (viewModel, new EmployeeCardView(viewModel));
        },
        iconPath: IconPath("Employee_Icon.png"));

    /// <summary>Alertes du personnel : ouvre la fiche du salarié concerné ou, à défaut, celle du dossier.</summary>
    private AlertListView CreateAlertList() =>
        new(ActivatorUtilities.CreateInstance<AlertListViewModel>(
            _serviceProvider,
            (Action<Guid?, Action>)((employeeId, onSaved) =>
            {
                // The alert list passes an employee id when the alert concerns one; otherwise the
                // company card opens with the same after-save callback.
                if (employeeId is { } id)
                    OpenEmployeeCardFor(id, onSaved);
                else
                    ShowCompanyProfile(onSaved);
            })));

    private async Task LoadEmployeeAsync(EmployeeCardViewModel viewModel, Guid id)
    {
        try
        {
            // A null result leaves the card empty with no error shown; only a thrown exception is
            // reported.
            var employee = await _serviceProvider.GetRequiredService<IEmployeeService>().GetEmployeeAsync(id);
            if (employee is not null)
            {
                viewModel.Load(employee);
            }
        }
        catch (Exception exception)
        {
            // GetBaseException unwraps wrapped exceptions, so the innermost message is shown.
            _notifications.Error("Le salarié n'a pas pu être ouvert : " + exception.GetBaseException().Message,
                "Salariés");
        }
    }

    /// <summary>Liste des bulletins : chaque bulletin s'ouvre dans un onglet.</summary>
    private PayslipListView CreatePayslipList()
    {
        // Wraps OpenPayslipCard in a typed delegate for the list's constructor; the list supplies
        // its own refresh as onSaved.
        Action<PayslipSummaryDto, Action> openPayslip =
            (payslip, onSaved) => OpenPayslipCard(payslip, onSaved);
        return new PayslipListView(ActivatorUtilities.CreateInstance<PayslipListViewModel>(
            _serviceProvider,
            openPayslip));
    }

    /// <summary>
    /// Ouvre un bulletin depuis le tableau de bord et rafraîchit celui-ci après enregistrement.
    /// </summary>
    public void OpenPendingPayslip(PayslipSummaryDto payslip)
    {
        // Saving from a card opened this way reloads the dashboard rather than a list.
        OpenPayslipCard(payslip, () => _ = Dashboard.LoadAsync(LegalWarning));
    }

    private void OpenPayslipCard(PayslipSummaryDto payslip, Action onSaved) => OpenCard(
        kind: "Payslip",
        id: payslip.Id,
        onSaved: onSaved,
        create: () =>
        {
            var viewModel = ActivatorUtilities.CreateInstance<PayslipCardViewModel>(_serviceProvider);
            // The card loads its payslip in the background after the tab is created; the task is
            // discarded.
            _ = viewModel.OpenAsync(payslip.Id);
            return (viewModel, new PayslipCardView(viewModel));
        },
        iconPath: IconPath("Bulletin_Icon.png"));

    /// <summary>
    /// Ouvre un onglet de fiche : réutilise l'onglet déjà ouvert pour cet élément ou en crée un.
    /// Le titre de l'onglet suit le ViewModel, Enregistrer/Supprimer/Fermer sont répercutés sur l'onglet.
    /// </summary>
    private void OpenCard(
        string kind,
        Guid? id,
        Action onSaved,
        Func<(ICardViewModel viewModel, UserControl view)> create,
        string? iconPath = null)
    {
        // Existing records get a stable key, for example "Payslip:{id}", so reopening one selects
        // its tab; new records get a random suffix, so two new cards never share a tab.
        var key = id is { } tabId ? $"{kind}:{tabId}" : $"{kind}:new:{Guid.NewGuid():N}";
        if (Tabs.FirstOrDefault(t => t.TabKey == key) is { } existing)
        {
            SelectedTab = existing;
            return;
        }

        // The view model and view are created only when no matching tab exists, so an open card is
        // never rebuilt.
        var (viewModel, view) = create();
        var tab = DynamicTabHelper.AddOrSelect(Tabs, view, viewModel.TabTitle, key, canClose: true, iconPath: iconPath);

        viewModel.PropertyChanged += (_, e) =>
        {
            // An empty property name conventionally means that every property changed, so it also
            // refreshes the caption.
            if (e.PropertyName is nameof(viewModel.TabTitle) or "")
            {
                tab.TabTitle = viewModel.TabTitle;
            }
        };
        viewModel.Saved += (_, savedId) =>
        {
            // The key becomes "{kind}:{savedId}", so a card that was new is found by its real id
            // afterwards, and the caller's refresh runs.
            tab.TabKey = $"{kind}:{savedId}";
            onSaved();
        };
        // A close requested by the card asks about unsaved changes, like closing the tab by hand.
        viewModel.CloseRequested += async (_, _) => await tab.Close(askForSave: true);
        viewModel.Deleted += async (_, _) =>
        {
            // The caller's refresh runs before the tab closes, so the list drops the deleted
            // record.
            onSaved();
            await tab.Close(); // La fiche est supprimée : pas de question de sauvegarde
        };
        SelectedTab = tab;
    }

    /// <summary>
    /// « Sauvegarder le dossier… » : enregistre tout le dossier actuel dans un fichier .nova.
    /// </summary>
    private async Task BackUpCompanyAsync()
    {
        // Runs only with an open company; the command predicate requires one as well.
        var company = _workspace.CurrentCompany;
        if (company is null)
        {
            return;
        }

        // The default folder is created first so that the save dialog can open in it.
        Directory.CreateDirectory(CompanyBackupFolder);
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = $"Sauvegarder le dossier « {company.Name} »",
            InitialDirectory = CompanyBackupFolder,
            FileName = SafeFileName($"{company.Code} {company.Name} {DateTime.Now:yyyyMMdd-HHmm}.nova"),
            DefaultExt = ".nova",
            Filter = CompanyBackupFilter,
        };
        // Cancelling the dialog exits before the wait cursor is set, so the finally block below
        // does not apply.
        if (dialog.ShowDialog(Owner) != true)
        {
            return;
        }

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            var service = _serviceProvider.GetRequiredService<ICompanyBackupService>();
            // Task.Run keeps the service call off the UI thread; the file is written only after
            // the whole backup is in memory.
            var backup = await WithBusyAsync("Sauvegarde du dossier en cours…",
                () => Task.Run(() => service.BackupAsync()));
            await File.WriteAllBytesAsync(dialog.FileName, backup.Content);
            // The size is shown in megabytes (bytes divided by 1,048,576) with one decimal; for
            // example, 3,670,016 bytes shows as 3.5, and the notification stays up for ten
            // seconds.
            _notifications.Success(
                $"Dossier « {company.Name} » sauvegardé ({backup.Info.Employees} salarié(s), " +
                $"{backup.Info.Payslips} bulletin(s), {backup.Content.Length / 1_048_576.0:N1} Mo) :\n{dialog.FileName}",
                "Sauvegarde du dossier", TimeSpan.FromSeconds(10));
        }
        catch (Exception exception)
        {
            _notifications.Error("La sauvegarde du dossier a échoué : " + exception.GetBaseException().Message,
                "Sauvegarde du dossier");
        }
        finally
        {
            // The cursor is reset whether the backup succeeded or failed.
            Mouse.OverrideCursor = null;
        }
    }

    /// <summary>
    /// « Restaurer un dossier… » : crée un nouveau dossier ou remplace entièrement un
    /// dossier du poste par celui d'un fichier .nova.
    /// </summary>
    private async Task RestoreCompanyAsync()
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Restaurer un dossier",
            InitialDirectory = Directory.Exists(CompanyBackupFolder) ? CompanyBackupFolder : null,
            Filter = "Dossier Smart-mill Nova (*.nova)|*.nova|Tous les fichiers (*.*)|*.*",
        };
        if (dialog.ShowDialog(Owner) != true)
        {
            return;
        }

        // The file is read once; the same bytes feed both the preview and the restore.
        var service = _serviceProvider.GetRequiredService<ICompanyBackupService>();
        byte[] content;
        CompanyRestorePreviewDto preview;
        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            content = await File.ReadAllBytesAsync(dialog.FileName);
            // The preview says whether the backup matches a company on this machine
            // (ReplacedCompanyId set) or will be added as new.
            preview = await WithBusyAsync("Lecture de la sauvegarde du dossier…",
                () => Task.Run(() => service.PreviewAsync(content)));
        }
        catch (Exception exception)
        {
            _notifications.Error("Le fichier n'a pas pu être lu : " + exception.GetBaseException().Message,
                "Restaurer un dossier");
            // A file that cannot be read or previewed stops here, before any confirmation.
            return;
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }

        var sauvegarde = preview.Backup;
        // The wording changes with the preview: adding a new company versus replacing an existing
        // one after a safety copy.
        var description = preview.ReplacedCompanyId is null
            ? "Il n'existe pas sur ce poste : il sera ajouté comme nouveau dossier."
            : $"Il remplacera le dossier « {preview.ReplacedCompanyName} » ({preview.ReplacedCompanyCode}) de ce poste : toutes ses données actuelles seront " +
              "remplacées par celles du fichier. Une copie du dossier actuel est faite avant, pour pouvoir revenir en arrière.";
        // Replacing an existing company shows a warning icon, adding one a question icon; No is
        // the default button in both cases.
        var answer = MessageBox.Show(Owner!,
            $"Dossier « {sauvegarde.Name} » ({sauvegarde.Code})\n" +
            $"sauvegardé le {sauvegarde.CreatedAt:dd/MM/yyyy à HH:mm}"
                + (sauvegarde.CreatedBy is { Length: > 0 } by ? $" par {by}" : string.Empty)
                + $" (version {sauvegarde.AppVersion})\n" +
            $"{sauvegarde.Employees} salarié(s), {sauvegarde.Exercices} exercice(s), {sauvegarde.Payslips} bulletin(s)\n\n" +
            description + "\n\n" +
            "Les autres dossiers ne sont pas touchés.\n\nRestaurer ce dossier ?",
            "Restaurer un dossier",
            MessageBoxButton.YesNo,
            preview.ReplacedCompanyId is null ? MessageBoxImage.Question : MessageBoxImage.Warning,
            MessageBoxResult.No);
        // A No answer, or a refusal to close the open tabs, ends the restore with nothing changed.
        if (answer != MessageBoxResult.Yes || !await CloseTabsAsync("pour restaurer le dossier"))
        {
            return;
        }

        CompanyRestoreDto result;
        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // Failures are reported as leaving every company unchanged, and the method returns
            // without switching.
            result = await WithBusyAsync("Restauration du dossier en cours…",
                () => Task.Run(() => service.RestoreAsync(content)));
        }
        catch (Exception exception)
        {
            _notifications.Error("La restauration a échoué, aucun dossier n'a été modifié : "
                + exception.GetBaseException().Message, "Restaurer un dossier");
            return;
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }

        // The first line says whether a company was replaced or added; further paragraphs follow
        // only when they apply.
        var message = new List<string>
        {
            result.Replaced
                ? $"Le dossier « {result.Name} » ({result.Code}) a été remplacé."
                : $"Le dossier « {result.Name} » ({result.Code}) a été ajouté.",
        };
        // A safety copy path exists only when a company was replaced; it is marked as on the
        // server in remote mode.
        if (result.SafetyCopyPath is not null)
        {
            message.Add("Copie du dossier remplacé" + (ConnectionSettings.Load()?.Mode == ClientMode.Remote ? " (sur le serveur)" : string.Empty) + " :\n"
                + result.SafetyCopyPath);
        }
        // Lists any legal parameter sets the restore added.
        if (result.LegalParametersAdded.Count > 0)
        {
            message.Add("Paramètres légaux ajoutés : " + string.Join(", ", result.LegalParametersAdded) + ".");
        }

        MessageBox.Show(Owner!, string.Join("\n\n", message), "Restaurer un dossier", MessageBoxButton.OK, MessageBoxImage.Information);
        // Opens the restored company; the tabs are already closed here, so SwitchCompanyAsync does
        // not ask again.
        await SwitchCompanyAsync(result.Name, () => _workspace.OpenAsync(result.Id));
    }

    /// <summary>
    /// Choix du dossier : ouvrir un dossier, changer de dossier, en créer un ou en
    /// supprimer un.
    /// </summary>
    private async Task ChangeCompanyAsync()
    {
        try
        {
            var current = _workspace.CurrentCompany;
            var companies = await _workspace.GetCompaniesAsync();
            // Only admins get the delete callback in the chooser, and it passes closeTabs false,
            // so deleting from there leaves the open tabs alone.
            var choice = CompanyDialogs.Choose(companies, current?.Id, Owner, null, _access.IsAdmin,
                null, _access.IsAdmin ? (async (c, w) => await DeleteCompanyCoreAsync(c, w, false)) : null);
            // A null choice means the chooser was cancelled.
            if (choice is null)
            {
                return;
            }

            var company = choice.Company;
            // A choice without a company is the "new company" entry.
            if (company is null)
            {
                await NewCompanyAsync();
                return;
            }

            // Picking the company already open only shows a notice and keeps the tabs.
            if (company.Id == current?.Id)
            {
                _notifications.Information("Le dossier « " + company.Name + " » est déjà ouvert.",
                    "Dossier");
                return;
            }

            await SwitchCompanyAsync(company.Name, () => _workspace.OpenAsync(company.Id));
        }
        catch (Exception exception)
        {
            _notifications.Error("La liste des dossiers n'a pas pu être chargée : " + exception.GetBaseException().Message,
                "Dossier");
        }
    }

    /// <summary>
    /// « Supprimer le dossier… » : supprime le dossier ouvert après confirmation,
    /// puis en ouvre un autre.
    /// </summary>
    private async Task DeleteCompanyAsync()
    {
        var company = _workspace.CurrentCompany;
        if (company is null)
        {
            return;
        }

        IReadOnlyList<CompanyDto> others;
        try
        {
            // The other companies are loaded before asking, so a failure to load them stops the
            // deletion before anything changes.
            var companies = await _workspace.GetCompaniesAsync();
            others = [.. companies.Where(c => c.Id != company.Id)];
        }
        catch (Exception exception)
        {
            _notifications.Error("La liste des dossiers n'a pas pu être chargée : " + exception.GetBaseException().Message,
                "Supprimer le dossier");
            return;
        }

        // Deleting the last company is refused, because another one must be opened afterwards.
        if (others.Count == 0)
        {
            _notifications.Error("Le dernier dossier ne peut pas être supprimé : créez ou restaurez-en un autre d'abord.",
                "Supprimer le dossier");
            return;
        }

        // Passes closeTabs true, so the user must accept closing the tabs before the company is
        // deleted.
        if (!await DeleteCompanyCoreAsync(company, Owner, true))
        {
            return;
        }

        // Un seul dossier restant, ou choix parmi les autres.
        var next = others.Count == 1 ? others[0] : CompanyDialogs.Choose(others, null, Owner, null, false, null, null)?.Company ?? others[0];

        // The tabs are already closed, so SwitchCompanyAsync opens the next company without asking
        // again.
        await SwitchCompanyAsync(next.Name, () => _workspace.OpenAsync(next.Id));
    }

    /// <summary>
    /// Cœur de la suppression d'un dossier (confirmation saisie, suppression avec copie de
    /// sauvegarde, annonce du résultat), partagé avec la fenêtre de choix du dossier,
    /// qui ne ferme pas les onglets (<paramref name="closeTabs"/>).
    /// </summary>
    /// <returns>True si le dossier a été supprimé.</returns>
    internal async Task<bool> DeleteCompanyCoreAsync(CompanyDto company, Window? owner, bool closeTabs)
    {
        // The confirmation returns the text the user typed, or null on cancel, and that text goes
        // to DeleteAsync with the company id.
        var typed = CompanyDialogs.ConfirmDeletion(company, owner ?? Owner);
        // Without a confirmation, or with closeTabs set and the tab-closing refused, nothing is
        // deleted and the method returns false.
        if (typed is null || (closeTabs && !await CloseTabsAsync("pour supprimer le dossier")))
        {
            return false;
        }

        CompanyDeletionDto deletion;
        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            var service = _serviceProvider.GetRequiredService<ICompanyBackupService>();
            // The service call runs off the UI thread under the busy indicator; a failure reports
            // that nothing changed and returns false.
            deletion = await WithBusyAsync("Suppression du dossier en cours…",
                () => Task.Run(() => service.DeleteAsync(company.Id, typed)));
        }
        catch (Exception exception)
        {
            _notifications.Error("La suppression a échoué, le dossier n'a pas été modifié : "
                + exception.GetBaseException().Message, "Supprimer le dossier");
            return false;
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }

        // The result goes to the calling window when one is given, for example the company
        // chooser, and otherwise to the main window.
        MessageBox.Show(owner ?? Owner!,
            $"Le dossier « {deletion.Name} » ({deletion.Code}) a été supprimé.\n\n" +
            $"Copie de sauvegarde" + (ConnectionSettings.Load()?.Mode == ClientMode.Remote ? " (sur le serveur)" : string.Empty) + $" :\n{deletion.SafetyCopyPath}",
            "Supprimer le dossier", MessageBoxButton.OK, MessageBoxImage.Information);
        return true;
    }

    /// <summary>
    /// « Nouveau dossier » : crée un nouveau dossier et l'ouvre.
    /// </summary>
    private async Task NewCompanyAsync()
    {
        // isFirstCompany is false because this path runs from an open session; a null request
        // means the user cancelled.
        var request = CompanyDialogs.NewCompany(isFirstCompany: false, Owner);
        if (request is null)
        {
            return;
        }

        // Creating goes through the same switch as opening, so the tabs close first and the new
        // company becomes the open one.
        await SwitchCompanyAsync(request.Name, () => _workspace.CreateAsync(request));
    }

    /// <summary>
    /// Ferme les onglets du dossier ouvert, change de dossier puis annonce le résultat.
    /// </summary>
    private async Task SwitchCompanyAsync(string targetName, Func<Task<CompanyDto>> open)
    {
        // Every company change closes the tabs first; if the user refuses, the target is not
        // opened.
        if (!await CloseTabsAsync("pour ouvrir le dossier « " + targetName + " »"))
        {
            return;
        }

        try
        {
            // The delegate either opens an existing company or creates one, and returns its DTO.
            var company = await open();
            // Title and summaries are refreshed and awaited here, so the success notice comes
            // after the status lines are up to date.
            ShowCompany();
            await RefreshSummariesAsync();
            _notifications.Success("Dossier « " + company.Name + " » ouvert.", "Dossier");
        }
        catch (Exception exception)
        {
            // The error names the requested target, because on failure no company DTO is
            // available.
            _notifications.Error("Le dossier « " + targetName + " » n'a pas pu être ouvert : "
                + exception.GetBaseException().Message, "Dossier");
        }
    }

    /// <summary>
    /// Save filter for company backups; the restore dialog adds an "all files" entry to it.
    /// </summary>
    private const string CompanyBackupFilter = "Dossier Smart-mill Nova (*.nova)|*.nova";

    /// <summary>
    /// Dossier par défaut des sauvegardes de dossiers, dans les documents de l'utilisateur.
    /// </summary>
    private static string CompanyBackupFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "QuadaNex", "Dossiers");

    /// <summary>
    /// Replaces every character that is invalid in a file name with an underscore, so a company
    /// named "Dupont/Fils" with code "A1" gives "A1 Dupont_Fils {date}.nova".
    /// </summary>
    private static string SafeFileName(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
    }

    /// <summary>Sauvegarde complète de la base de données dans un fichier .bak.</summary>
    private async Task BackUpAsync(IDatabaseBackupService backups)
    {
        // The service's default folder is created so that the dialog can open in it.
        var folder = backups.DefaultFolder;
        Directory.CreateDirectory(folder);
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = "Sauvegarder la base de données",
            InitialDirectory = folder,
            FileName = $"QuadaNex-{DateTime.Now:yyyyMMdd-HHmm}.bak",
            DefaultExt = ".bak",
            Filter = "Sauvegarde Smart-mill Nova (*.bak)|*.bak",
        };
        if (dialog.ShowDialog(Owner) != true)
        {
            return;
        }

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // The backup writes to the chosen path through the service off the UI thread; the
            // result gives the final path and the size shown in the notice.
            var backup = await WithBusyAsync("Sauvegarde de la base de données en cours…",
                () => Task.Run(() => backups.BackupAsync(dialog.FileName)));
            _notifications.Success($"Sauvegarde créée ({backup.SizeBytes / 1_048_576.0:N1} Mo) :\n{backup.FilePath}",
                "Sauvegarde", TimeSpan.FromSeconds(10));
        }
        catch (Exception exception)
        {
            _notifications.Error("La sauvegarde a échoué : " + exception.GetBaseException().Message, "Sauvegarde");
        }
        finally
        {
            // Resets the cursor on success and on failure alike.
            Mouse.OverrideCursor = null;
        }
    }

    /// <summary>
    /// Restaure toute la base de données depuis un fichier .bak, puis déconnecte l'utilisateur.
    /// </summary>
    private async Task RestoreAsync(IDatabaseBackupService backups)
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Restaurer une sauvegarde",
            InitialDirectory = Directory.Exists(backups.DefaultFolder) ? backups.DefaultFolder : null,
            Filter = "Sauvegarde Smart-mill Nova (*.bak)|*.bak|Tous les fichiers (*.*)|*.*",
        };
        if (dialog.ShowDialog(Owner) != true)
        {
            return;
        }

        // The file's name and last write time are shown so the user can check which backup will
        // replace every company.
        var file = new FileInfo(dialog.FileName);
        // Warning icon with No as the default, since this replaces the whole database, not a
        // single company.
        var answer = MessageBox.Show(Owner!,
            "Toutes les données actuelles (tous les dossiers) vont être remplacées par celles de la sauvegarde :\n\n" +
            $"{file.Name}\ndu {file.LastWriteTime:dd/MM/yyyy à HH:mm}\n\n" +
            "Une copie de la base actuelle est faite avant, pour pouvoir revenir en arrière. Vous serez ensuite déconnecté.\n\nRestaurer cette sauvegarde ?",
            "Restaurer", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
        // A No answer, or a refusal to close the tabs, leaves the database untouched.
        if (answer != MessageBoxResult.Yes || !await CloseTabsAsync("pour restaurer la sauvegarde"))
        {
            return;
        }

        DatabaseRestoreDto result;
        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // The restore uses the full path from FileInfo and runs off the UI thread; a failure
            // reports the database as unchanged and skips the sign-out.
            result = await WithBusyAsync("Restauration de la base de données en cours…",
                () => Task.Run(() => backups.RestoreAsync(file.FullName)));
        }
        catch (Exception exception)
        {
            _notifications.Error("La restauration a échoué, la base n'a pas été modifiée : "
                + exception.GetBaseException().Message, "Restaurer");
            return;
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }

        // Shows where the replaced database was copied before the session ends.
        MessageBox.Show(Owner!,
            "La sauvegarde a été restaurée.\n\nCopie de la base remplacée :\n" + result.SafetyBackup.FilePath + "\n\nReconnectez-vous.",
            "Restaurer", MessageBoxButton.OK, MessageBoxImage.Information);
        // The session ends after a database restore; the tabs are already closed, so the sign-out
        // does not ask again.
        await SignOutAsync();
    }

    /// <summary>Choix du mode de connexion, pris en compte à la prochaine ouverture de session.</summary>
    private void EditConnection()
    {
        // The window starts from the saved settings, which may be null.
        var window = new ModeSelectionWindow(ConnectionSettings.Load()) { Owner = Owner };
        if (window.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // The new mode and API address are only saved; the running session keeps its
            // connection until the next sign-in.
            new ConnectionSettings(window.SelectedMode, window.ApiBaseUrl).Save();
            _notifications.Information("La connexion sera prise en compte à la prochaine ouverture de session (Dossier › Se déconnecter).",
                "Connexion");
        }
        catch (Exception exception)
        {
            _notifications.Error("La connexion n'a pas pu être enregistrée : " + exception.GetBaseException().Message,
                "Connexion");
        }
    }

    private async Task SignOutAsync()
    {
        // Sign-out stops if the user refuses to close the tabs.
        if (!await CloseTabsAsync("pour vous déconnecter"))
        {
            return;
        }

        try
        {
            // The service logout is given five seconds, so a slow or unreachable service cannot
            // hold the window.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            await _serviceProvider.GetRequiredService<IAccountService>().LogoutAsync(timeout.Token);
        }
        catch
        {
            // Un échec de la déconnexion côté service n'empêche pas de fermer la session.
        }

        // Raised even when the logout call failed or timed out, so the window always returns to
        // the sign-in screen.
        SignOutRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Ferme les onglets après confirmation, sauf celui de l'accueil.
    /// </summary>
    /// <returns>False si l'utilisateur refuse de fermer les onglets ouverts.</returns>
    private async Task<bool> CloseTabsAsync(string? reason = null)
    {
        // The closable tabs are listed first, so closing them does not modify the collection being
        // enumerated; the home tab is excluded.
        var closable = Tabs.Where(t => t.CanClose).ToList();
        if (closable.Count > 0)
        {
            // The reason is added to the question; for example, three tabs and "pour vous
            // déconnecter" give "Les 3 onglet(s) ouvert(s) seront fermés pour vous déconnecter."
            var message = reason is null
                ? $"Fermer les {closable.Count} onglet(s) ouvert(s) ?"
                : $"Les {closable.Count} onglet(s) ouvert(s) seront fermés {reason}.";
            // The prompt appears only when there is a tab to close; with none, the method returns
            // true without asking.
            if (MessageBox.Show(Owner!,
                message + " Les modifications non enregistrées seront perdues.\n\nContinuer ?",
                "Dossier", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) != MessageBoxResult.Yes)
            {
                return false;
            }
        }

        foreach (var tab in closable)
        {
            // Tabs close without the per-tab save question, because the prompt above already
            // warned about losing unsaved changes.
            await tab.Close();
        }

        // Home becomes the selected tab again, which also reloads the dashboard through the
        // SelectedTab setter.
        SelectedTab = Tabs.FirstOrDefault(t => t.TabKey == HomeTabKey);
        return true;
    }

    private void ShowCompany()
    {
        var company = _workspace.CurrentCompany;
        // Reads the workspace directly, so it also shows the placeholder when no company is open.
        CompanySummary = company is null
            ? "Aucun dossier ouvert"
            : $"Dossier : {company.Name} ({company.Code})";
        Title = company is null ? AppName : $"{AppName} – {company.Name}";
    }

    /// <summary>Annonce l'exercice en cours et les avertissements du tableau de bord.</summary>
    private async Task RefreshSummariesAsync()
    {
        try
        {
            var exercices = await _serviceProvider.GetRequiredService<IExerciceService>().GetExercicesAsync();
            // Takes the first open exercise in the order the service returns them.
            var open = exercices.FirstOrDefault(e => e.IsOpen);
            ExerciceSummary = open is null
                ? "Aucun exercice ouvert"
                : $"Exercice en cours : {open.Label} ({open.StartDate:d} – {open.EndDate:d})";
        }
        catch
        {
            // Any failure resets the exercise line to its placeholder instead of leaving the text
            // of the previous company.
            ExerciceSummary = "Exercice";
        }

        try
        {
            var parameters = await _serviceProvider.GetRequiredService<IParametersService>().GetLegalParametersAsync();
            // A parameter set applies when today falls within its range; a null ValidTo means no
            // end date, so a set valid from any past day with no ValidTo applies today.
            var effective = parameters.FirstOrDefault(l => l.ValidFrom <= DateTime.Today
                && (l.ValidTo == null || l.ValidTo >= DateTime.Today));
            // A warning is raised only when the first applying set is still a draft; a validated
            // set, or none at all, clears it.
            LegalWarning = effective is { Status: ParameterStatus.Draft }
                ? $"Les paramètres légaux « {effective.Label} » (barème de l'IR, CNSS, AMO, frais professionnels…) " +
                  "n'ont pas encore été validés par un expert-comptable. Les bulletins le mentionnent tant que ce n'est pas fait."
                : null;
        }
        catch
        {
            // A failure clears the warning rather than keeping one from the previous company.
            LegalWarning = null;
        }

        // The dashboard reloads last, with the warning just computed.
        await Dashboard.LoadAsync(LegalWarning);
    }
}
