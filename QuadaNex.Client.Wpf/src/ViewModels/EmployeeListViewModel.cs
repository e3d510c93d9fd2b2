/*
 * Backs a paged employee list screen. The search text, the active-only switch and the tag filter
 * each reset the list to the first page and start LoadAsync, which refreshes the tag choices and
 * then fetches one page of PageSize summaries from the employee service. Overlapping loads are
 * settled by a version counter, so only the most recent call fills Items, restores the selection
 * and clears IsLoading. Commands read Selected, or the multi-selection passed in through
 * SetSelection, and check access rights. They then hand the work to the services, the card opener
 * or delegates the view supplies, such as Confirm and the file pickers. Deletion and spreadsheet
 * import both end with a fresh LoadAsync, so the page reflects what the service now holds.
 */
using QuadaNex.Client.Wpf.Coordinators;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Security;
using Smartmill.Sdk.Wpf.Utils;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>Liste des salariés : recherche, filtre actif, envoi vers la carte.</summary>
public sealed class EmployeeListViewModel : ObservableBase
{
    private readonly IEmployeeService _service;
    private readonly INotificationService _notifications;
    /// <summary>
    /// Opens an employee card: it receives null for a new employee or the chosen summary, plus a
    /// callback that reloads this list.
    /// </summary>
    private readonly Action<EmployeeSummaryDto?, Action> _openCard;

    /// <summary>
    /// Holds only the current page; LoadAsync clears it and refills it from each fetched page.
    /// </summary>
    public ObservableCollection<EmployeeSummaryDto> Items { get; } = new();
    public string Caption => "Paie";
    public string Title => "Salariés";

    /// <summary>
    /// Values bound to ActiveOnly: true limits the list to active employees, false shows everyone.
    /// </summary>
    public IReadOnlyList<OptionItem<bool>> ActivityOptions { get; } = new[]
    {
        new OptionItem<bool>(true, "En activité"),
        new OptionItem<bool>(false, "Tous les salariés"),
    };

    /// <summary>« Toutes » + les étiquettes renseignées sur les salariés.</summary>
    public ObservableCollection<OptionItem<string>> TagOptions { get; } = new() { new OptionItem<string>(string.Empty, "Toutes les étiquettes") };

    /// <summary>
    /// Multi-selection pushed by the view through SetSelection; Targets prefers it over Selected,
    /// and the single-employee commands stay disabled while it holds more than one entry.
    /// </summary>
    public IReadOnlyList<EmployeeSummaryDto> SelectedItems { get; private set; } = Array.Empty<EmployeeSummaryDto>();

    /// <summary>Pages de 50 salariés.</summary>
    public const int PageSize = 50;

    /// <summary>
    /// Optional; when absent, ImportAsync's busy scope is simply null and the import runs without
    /// an indicator.
    /// </summary>
    private readonly IBusyService? _busy;
    private readonly ILoanService _loans;
    private readonly IPrintCoordinator _prints;
    private readonly IExerciceService _exercices;
    private readonly IPayslipService _payslips;
    private EmployeeSummaryDto? _selected;
    private string _searchText = string.Empty;
    private bool _activeOnly = true;
    /// <summary>
    /// Empty string means no tag filter; LoadAsync sends null to the service in that case.
    /// </summary>
    private string _tagFilter = string.Empty;
    private readonly QuadaNex.Client.Wpf.Services.ClientAccess _access;

    public EmployeeSummaryDto? Selected
    {
        get => _selected;
        // The requery matters because Open, both certificates, loans and delete all test the
        // selection in their can-execute checks.
        set { if (Set(ref _selected, value)) { CommandManager.InvalidateRequerySuggested(); } }
    }

    /// <summary>
    /// Null becomes empty. A real change returns to the first page and starts a load without
    /// awaiting it, so fast typing can start several loads, which the version check in LoadAsync
    /// sorts out.
    /// </summary>
    public string SearchText { get => _searchText; set { if (!Set(ref _searchText, value ?? string.Empty)) { return; } _pageIndex = 0; _ = LoadAsync(); } }
    public string SearchPlaceholder => "Rechercher par matricule, nom, CIN ou n° CNSS…";
    public IEnumerable<EmployeeSummaryDto> ItemsView => Items;
    public ICommand ClearSearchCommand => new RelayCommand(_ => SearchText = string.Empty);

    /// <summary>Toutes les fiches portant l'étiquette choisie, pas seulement la page affichée.</summary>
    public string TagFilter { get => _tagFilter; set { if (!Set(ref _tagFilter, value ?? string.Empty)) { return; } _pageIndex = 0; _ = LoadAsync(); } }

    /// <summary>
    /// Updates TagOptions in place rather than rebuilding it, so the "all" entry and still-valid
    /// options keep their instances; on failure the old options simply remain.
    /// </summary>
    private async Task LoadTagsAsync()
    {
        try
        {
            var labels = await _service.GetTagsAsync();
            // Les étiquettes retirées des fiches quittent le filtre.
            foreach (var stale in TagOptions.Skip(1).Where(option => !labels.Contains(option.Value)).ToList())
            {
                // Skip(1) protects the "all tags" entry at index 0; ToList snapshots the stale
                // options before the collection is modified.
                TagOptions.Remove(stale);
            }
            // Et celles qu'une fiche vient d'apporter s'y ajoutent.
            foreach (var label in labels.Where(label => TagOptions.All(option => option.Value != label)))
            {
                // The All check runs again for each label as it is enumerated, so a label repeated
                // in the service result is added only once.
                TagOptions.Add(new OptionItem<string>(label, label));
            }
        }
        catch (Exception)
        {
            // Un échec de lecture des étiquettes ne bloque pas l'écran.
        }
    }
    /// <summary>Restreint la liste aux salariés en activité.</summary>
    public bool ActiveOnly { get => _activeOnly; set { if (!Set(ref _activeOnly, value)) { return; } _pageIndex = 0; _ = LoadAsync(); } }
    private bool _isLoading;
    /// <summary>
    /// Incremented by every LoadAsync call; a load whose captured number no longer matches has been
    /// overtaken and drops its results.
    /// </summary>
    private int _loadVersion;
    /// <summary>Vrai le temps du chargement : la liste ne prétend pas être vide pendant qu'elle s'ouvre.</summary>
    public bool IsLoading { get => _isLoading; private set { if (Set(ref _isLoading, value)) { OnPropertyChanged(nameof(EmptyMessage)); } } }

    /// <summary>Ce que la liste doit dire : rien pendant le chargement, l'invitation à créer une fiche sinon.</summary>
    public string? EmptyMessage => IsLoading || Items.Count > 0
        ? null
        : "Aucun salarié. Cliquez sur « Nouveau salarié » pour en ajouter un.";
    /// <summary>Nombre total de salariés, avec les séparateurs à la française.</summary>
    public string CountLabel => _total.ToString("N0", CultureInfo.GetCultureInfo("fr-FR"));
    public string TotalsText => string.Empty;

    /// <summary>
    /// Zero-based index of the page being shown.
    /// </summary>
    private int _pageIndex;
    /// <summary>
    /// Total matching employees reported by the service for the current filters, not the size of
    /// Items.
    /// </summary>
    private int _total;

    /// <summary>
    /// Ceiling division with at least one page: a total of 0 gives 1, and a total of 101 gives (101
    /// + 49) / 50 = 3.
    /// </summary>
    public int PageCount => Math.Max(1, (_total + PageSize - 1) / PageSize);
    /// <summary>
    /// The range comes from the page index and the rows actually received: page index 1 with 20
    /// rows and a total of 70 reads "51–70 sur 70 · page 2 / 2".
    /// </summary>
    public string PageLabel => _total == 0
        ? "Aucun salarié"
        : $"{_pageIndex * PageSize + 1}–{_pageIndex * PageSize + Items.Count} sur {CountLabel} · page {_pageIndex + 1} / {PageCount}";

    public ICommand PreviousPageCommand { get; }
    public ICommand NextPageCommand { get; }

    private Task GoToPageAsync(int index)
    {
        // Clamping keeps the index between the first and last page, so a stale command call cannot
        // request a page past the end.
        _pageIndex = Math.Clamp(index, 0, PageCount - 1);
        return LoadAsync();
    }

    /// <summary>
    /// Wires the commands with their can-execute rules and starts the first load without awaiting
    /// it; busy is the only optional dependency.
    /// </summary>
    public EmployeeListViewModel(IEmployeeService service, INotificationService notifications, QuadaNex.Client.Wpf.Services.ClientAccess access, Action<EmployeeSummaryDto?, Action> openCard, ILoanService loans, IPrintCoordinator prints, IExerciceService exercices, IPayslipService payslips, IBusyService? busy = null)
    {
        _busy = busy;
        _service = service;
        _notifications = notifications;
        _openCard = openCard;
        _loans = loans;
        _prints = prints;
        _exercices = exercices;
        _payslips = payslips;
        _access = access;

        RefreshCommand = new RelayCommand(async _ => await LoadAsync());
        // Paging is refused while _isLoading is set, so a second page request does not start on
        // top of a load in progress.
        PreviousPageCommand = new RelayCommand(async _ => await GoToPageAsync(_pageIndex - 1), _ => _pageIndex > 0 && !_isLoading);
        NextPageCommand = new RelayCommand(async _ => await GoToPageAsync(_pageIndex + 1), _ => _pageIndex + 1 < PageCount && !_isLoading);
        // Passing null to the card opener means a new employee; Refresh lets the card trigger a
        // reload of the list.
        NewCommand = new RelayCommand(_ => _openCard(null, Refresh), _ => _access.Can(SecurityModule.Employees, AccessRight.Modify));
        OpenCommand = new RelayCommand(_ => { if (Selected is { } e) { _openCard(e, Refresh); } }, _ => Selected is not null && SelectedItems.Count <= 1);
        WorkCertificateCommand = new RelayCommand(async _ => await PrintCertificateAsync(employee => QuadaNex.Client.Wpf.Services.Printing.CertificatePrinting.PreviewWorkAsync(_prints, employee)), _ => Selected is not null && SelectedItems.Count <= 1);
        SalaryCertificateCommand = new RelayCommand(async _ => await PrintCertificateAsync(employee => QuadaNex.Client.Wpf.Services.Printing.CertificatePrinting.PreviewSalaryAsync(_prints, employee, _exercices, _payslips, _service)), _ => Selected is not null && SelectedItems.Count <= 1);
        LoansCommand = new RelayCommand(_ => OpenLoans(), _ => Selected is not null && SelectedItems.Count <= 1 && _access.Can(SecurityModule.Payroll, AccessRight.Read));
        // Delete is the only command enabled for several employees at once, since it acts on
        // Targets rather than on Selected.
        DeleteCommand = new RelayCommand(async _ => await DeleteAsync(), _ => Targets().Count > 0 && _access.Can(SecurityModule.Employees, AccessRight.Delete));
        ExportTemplateCommand = new RelayCommand(_ => ExportTemplate());
        ImportCommand = new RelayCommand(async _ => await ImportAsync(), _ => !_isImporting && _access.Can(SecurityModule.Employees, AccessRight.Modify));
        _ = LoadAsync();
    }

    /// <summary>Choix du fichier à enregistrer, fourni par la vue. Chemin <c>null</c> : annulé.</summary>
    public Func<string, string?>? PickSavePath { get; set; }
    /// <summary>
    /// Returns the workbook path to import, or null when the operator cancels.
    /// </summary>
    public Func<string?>? PickOpenPath { get; set; }
    /// <summary>Demande de confirmation « oui/non » à l'opérateur.</summary>
    public Func<string, string, bool>? Confirm { get; set; }

    public ICommand ExportTemplateCommand { get; }
    public ICommand ImportCommand { get; }
    private bool _isImporting;

    public ICommand RefreshCommand { get; }
    public ICommand NewCommand { get; }
    public ICommand OpenCommand { get; }
    public ICommand WorkCertificateCommand { get; }
    public ICommand SalaryCertificateCommand { get; }
    public ICommand LoansCommand { get; }
    public ICommand DeleteCommand { get; }

    /// <summary>Ouvre la liste des prêts du salarié choisi.</summary>
    public Action<LoanListViewModel, string>? ShowLoans { get; set; }

    /// <summary>Les salariés cochés par l'opérateur : la suppression porte sur chacun d'eux.</summary>
    public void SetSelection(IEnumerable<EmployeeSummaryDto> items)
    {
        // ToList takes a copy, so later changes in the view's collection do not alter the targets
        // of a pending action.
        SelectedItems = items.ToList();
        OnPropertyChanged(nameof(SelectionText));
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Only a multi-selection gets a caption; zero or one checked row shows nothing.
    /// </summary>
    public string SelectionText => SelectedItems.Count > 1 ? $"{SelectedItems.Count} salariés sélectionnés" : string.Empty;

    /// <summary>Les salariés visés par une action : la sélection, ou à défaut la fiche ouverte.</summary>
    private IReadOnlyList<EmployeeSummaryDto> Targets() => SelectedItems.Count > 0
        ? SelectedItems
        : Selected is { } employee ? new[] { employee } : Array.Empty<EmployeeSummaryDto>();

    private void OpenLoans()
    {
        if (Selected is not { } employee)
        {
            return;
        }

        // A new loan list view model is built for each call from the employee's id; if ShowLoans
        // is not set, nothing is shown.
        ShowLoans?.Invoke(new LoanListViewModel(_loans, _service, _notifications, _access, employee.Id), "Prêts et avances – " + employee.FullName);
    }

    /// <summary>Certificat de travail ou de salaire : la fiche complète, pour pré-remplir les mentions.</summary>
    private async Task PrintCertificateAsync(Func<EmployeeDto, Task> print)
    {
        // Certificates need the full employee record rather than the list summary.
        if (Selected is not { } employee)
        {
            return;
        }

        try
        {
            // A record that vanished in the meantime raises an exception, which is reported the
            // same way as a printing failure.
            var full = await _service.GetEmployeeAsync(employee.Id) ?? throw new InvalidOperationException("Le salarié n'existe plus.");
            await print(full);
        }
        catch (Exception exception)
        {
            _notifications.Error("L'attestation n'a pas pu être préparée : " + exception.GetBaseException().Message, "Salariés");
        }
    }

    /// <summary>Supprime un ou plusieurs salariés encore vierges de tout bulletin, après une seule confirmation.</summary>
    /// <remarks>Collecte les refus : un salarié déjà payé signifie la sortie, pas la suppression. On poursuit sur les autres puis on prévient.</remarks>
    private async Task DeleteAsync()
    {
        // Snapshots the targets so that selection changes during the awaited deletions do not
        // change the loop.
        var targets = Targets().ToList();
        if (targets.Count == 0)
        {
            return;
        }

        var question = targets.Count == 1
            ? "Supprimer " + targets[0].FullName + " ? Seul un salarié sans bulletin peut être supprimé ; sinon, déclarez sa sortie."
            : $"Supprimer les {targets.Count} salariés sélectionnés ? Seuls ceux sans bulletin peuvent être supprimés ; pour les autres, déclarez la sortie.";
        // A missing Confirm delegate counts as a refusal, so nothing is deleted without an
        // explicit yes.
        if (Confirm?.Invoke(question, "Salariés") != true)
        {
            return;
        }

        var failures = new List<string>();
        // Deletions run one at a time; each failure is recorded with the employee's number and
        // name, and the loop moves on.
        foreach (var employee in targets)
        {
            try
            {
                await _service.DeleteAsync(employee.Id).ConfigureAwait(true);
            }
            catch (Exception exception)
            {
                failures.Add($"{employee.Number} {employee.FullName} : {exception.GetBaseException().Message}");
            }
        }

        if (failures.Count > 0)
        {
            // The count covers every failure, but only the first four lines are listed to keep the
            // notification short.
            _notifications.Warning($"{failures.Count} salarié(s) non supprimé(s) :\n{string.Join('\n', failures.Take(4))}", "Salariés", TimeSpan.FromSeconds(12));
        }
        else
        {
            _notifications.Success(targets.Count == 1 ? "Salarié supprimé." : $"{targets.Count} salariés supprimés.", "Salariés");
        }

        // Reloading after a deletion can land on an emptied last page, which LoadAsync handles by
        // stepping back.
        await LoadAsync();
    }

    /// <summary>
    /// Fire-and-forget reload, used as the callback handed to the card opener.
    /// </summary>
    private void Refresh() => _ = LoadAsync();

    /// <summary>Écrit le gabarit Excel vierge à l'emplacement choisi.</summary>
    private void ExportTemplate()
    {
        // A null picker and a cancelled dialog both end here with no file written.
        var path = PickSavePath?.Invoke("Gabarit des salariés.xlsx");
        if (path is null)
        {
            return;
        }

        try
        {
            // Only I/O and access errors become a notification, such as a target file locked by
            // another program; other exception types are not caught here.
            File.WriteAllBytes(path, QuadaNex.Client.Wpf.Services.Spreadsheets.EmployeeSheet.Template());
            _notifications.Success("Gabarit enregistré : " + Path.GetFileName(path), Title);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            _notifications.Error("Impossible d'écrire le fichier (est-il ouvert dans Excel ?) : " + exception.Message, Title);
        }
    }

    /// <summary>Lit un classeur Excel et crée, après confirmation, les salariés qu'il contient.</summary>
    /// <remarks>Les cellules illisibles ne bloquent pas la feuille ; les lignes refusées et les remarques sont affichées.</remarks>
    private async Task ImportAsync()
    {
        var path = PickOpenPath?.Invoke();
        if (path is null)
        {
            return;
        }

        // Raising the flag and requerying disables ImportCommand until the finally block resets
        // it, so a second import cannot start over this one.
        _isImporting = true;
        CommandManager.InvalidateRequerySuggested();
        try
        {
            IReadOnlyList<QuadaNex.Application.Commands.EmployeeImportRow> rows;
            IReadOnlyList<string> problems;
            try
            {
                // FileShare.ReadWrite lets the workbook be read even while another program holds
                // it open for writing.
                await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                rows = QuadaNex.Client.Wpf.Services.Spreadsheets.EmployeeSheet.Read(QuadaNex.Client.Wpf.Services.Spreadsheets.ExcelImport.ReadRows(stream), out problems);
            }
            catch (Exception exception) when (exception is InvalidDataException or IOException or DocumentFormat.OpenXml.Packaging.OpenXmlPackageException)
            {
                // A read failure ends the import early; the outer finally still clears the
                // importing flag.
                _notifications.Error("Le fichier n'a pas pu être lu (est-ce un classeur Excel .xlsx ?) : " + exception.Message, Title);
                return;
            }

            // An empty result shows up to four parse problems if there are any, otherwise a plain
            // "no employee" message.
            if (rows.Count == 0)
            {
                _notifications.Warning(problems.Count > 0 ? string.Join(Environment.NewLine, problems.Take(4)) : "La feuille ne contient aucun salarié.", Title, TimeSpan.FromSeconds(12));
                return;
            }

            // Problem notes are appended to the confirmation text, listing at most five, with an
            // ellipsis line when there are more.
            var notes = problems.Count > 0
                ? $"{Environment.NewLine}{Environment.NewLine}{problems.Count} remarque(s) sur le fichier (cellules illisibles laissées vides, colonnes ignorées) :{Environment.NewLine}{string.Join(Environment.NewLine, problems.Take(5))}{(problems.Count > 5 ? Environment.NewLine + "…" : string.Empty)}"
                : string.Empty;
            if (Confirm?.Invoke($"{rows.Count} salarié(s) trouvé(s) dans la feuille. Les créer ?{notes}", "Importer des salariés") != true)
            {
                return;
            }

            // The busy scope lasts to the end of the try block, covering both the service import
            // and the reload that follows it.
            using var working = _busy?.Begin("Import des salariés en cours…");
            var result = await _service.ImportAsync(rows);
            // Row failures and remarks are merged; the warning lists at most six of them, ending
            // with an ellipsis when more exist.
            var messages = result.Failures.Concat(result.Remarks).ToList();
            if (messages.Count > 0)
            {
                _notifications.Warning(
                    $"{result.Created} salarié(s) créé(s), {result.Failures.Count} ligne(s) refusée(s) :{Environment.NewLine}" +
                    $"{string.Join(Environment.NewLine, messages.Take(6))}{(messages.Count > 6 ? Environment.NewLine + "…" : string.Empty)}",
                    Title,
                    TimeSpan.FromSeconds(20));
            }
            else
            {
                _notifications.Success($"{result.Created} salarié(s) créé(s).", Title);
            }

            await LoadAsync();
        }
        catch (Exception exception)
        {
            // Any other failure, including one from the service import, becomes an error
            // notification.
            _notifications.Error("L'import a échoué : " + exception.GetBaseException().Message, Title);
        }
        finally
        {
            _isImporting = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    private async Task LoadAsync()
    {
        // The version is captured before any await, so every later check can tell whether a newer
        // load has started.
        var version = ++_loadVersion;
        IsLoading = true;
        // Tags are refreshed on each load so the filter keeps up with tags added or removed on
        // cards; LoadTagsAsync handles its own errors.
        await LoadTagsAsync();
        try
        {
            // A whitespace-only search counts as no search; otherwise the text is trimmed before
            // it is sent.
            string? text = string.IsNullOrWhiteSpace(SearchText) ? null : SearchText.Trim();
            string? tag = string.IsNullOrEmpty(TagFilter) ? null : TagFilter;
            // The offset is the page index times PageSize, so page index 2 asks for rows starting
            // at 100.
            var page = await _service.GetEmployeesPageAsync(text, ActiveOnly, _pageIndex * PageSize, PageSize, tag);
            if (version != _loadVersion)
            {
                return;
            }

            // Example: with 101 employees on page index 2, deleting the one on the last page
            // leaves a total of 100 and an empty page, so the index becomes (100 - 1) / 50 = 1
            // before a second fetch.
            if (page.Items.Count == 0 && page.Total > 0 && _pageIndex > 0)
            {
                // La dernière page a disparu (suppression) : on revient à la fin de la liste.
                _pageIndex = (page.Total - 1) / PageSize;
                page = await _service.GetEmployeesPageAsync(text, ActiveOnly, _pageIndex * PageSize, PageSize, tag);
                if (version != _loadVersion)
                {
                    return;
                }
            }

            _total = page.Total;

            // The selection is kept by id across the reload; it becomes null when that employee is
            // not on the new page.
            var selectedId = Selected?.Id;
            Items.Clear();
            foreach (var employee in page.Items)
            {
                Items.Add(employee);
            }

            Selected = Items.FirstOrDefault(e => e.Id == selectedId);
            // These labels are computed from _total and Items, so they need explicit notifications
            // once the page is replaced.
            OnPropertyChanged(nameof(CountLabel));
            OnPropertyChanged(nameof(TotalsText));
            OnPropertyChanged(nameof(PageLabel));
        }
        catch (Exception exception)
        {
            // Failures are reported here rather than propagated, since most callers start loads
            // without awaiting them.
            _notifications.Error("La liste n'a pas pu être chargée : " + exception.GetBaseException().Message, Title);
        }
        finally
        {
            // Only the newest load clears IsLoading; an overtaken load leaves the flag to the load
            // that replaced it.
            if (version == _loadVersion)
            {
                IsLoading = false;
            }
        }
    }
}
