/*
 * Fetches one page of employee alerts from the employee service, filtered by alert kind and a
 * trimmed search text, and exposes it as display rows for a WPF list. Changing the kind or the
 * search resets to the first page and starts a load, while the paging commands clamp the target
 * index first. Each load takes a version number, and only the newest load applies its result and
 * clears the busy flag. A load rebuilds the kind options with counts, keeps the chosen kind by
 * value, then replaces the rows and refreshes the labels.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Notifications;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>Une ligne d'alerte prête à afficher.</summary>
public sealed record AlertRow(EmployeeAlertDto Alert)
{
    /// <summary>
    /// Kinds not matched in KindLabel show as "RIB".
    /// </summary>
    public string Nature => AlertListViewModel.KindLabel(Alert.Kind);
    public string Subject => Alert.Subject;
    public string Message => Alert.Message;
    /// <summary>
    /// Any level other than Danger or Warning shows as information.
    /// </summary>
    public string Level => Alert.Level switch
    {
        AlertLevel.Danger => "Urgent",
        AlertLevel.Warning => "À surveiller",
        _ => "Information",
    };
    /// <summary>
    /// Formats the date as a French short date, day before month, and shows an empty string when
    /// there is no date.
    /// </summary>
    public string DateText => Alert.Date is { } date
        ? date.ToString("d", CultureInfo.GetCultureInfo("fr-FR"))
        : string.Empty;
}

/// <summary>
/// Page « Alertes du personnel ». Une alerte est une obligation de suivi
/// tirée d'une fiche de salarié — retraite, SMIG, informations obligatoires,
/// reprise de maternité, contrat ANAPEC, RIB manquant. Elle n'a pas d'écran
/// propre : elle renvoie au dossier du salarié.
/// </summary>
public sealed class AlertListViewModel : ObservableBase
{
    public const int PageSize = 50;

    private readonly IEmployeeService _service;
    private readonly INotificationService _notifications;
    /// <summary>
    /// Receives the employee id and a reload action, so the list can refresh after the employee
    /// record is handled.
    /// </summary>
    private readonly Action<Guid?, Action> _open;
    private AlertKindOption _kind;
    private AlertRow? _selected;
    private int _pageIndex;
    private int _total;
    /// <summary>
    /// Holds result.All, the overall count, while _total holds result.Total, which drives the
    /// paging.
    /// </summary>
    private int _all;
    private bool _isLoading;
    private bool _loaded;
    private string _searchText = "";
    /// <summary>
    /// Incremented at the start of every load so that a load can tell whether a newer one has
    /// started since.
    /// </summary>
    private int _loadVersion;

    /// <param name="open">
    /// Ouvre le dossier d'un salarié, avec le callback qui recharge la liste.
    /// </param>
    public AlertListViewModel(IEmployeeService service, INotificationService notifications, Action<Guid?, Action> open)
    {
        _service = service;
        _notifications = notifications;
        _open = open;

        // Disabled while a load runs, like the paging commands.
        RefreshCommand = new RelayCommand(async _ => await LoadAsync(), _ => !_isLoading);
        OpenCommand = new RelayCommand(_ =>
        {
            if (Selected is { } row)
            {
                _open(row.Alert.EmployeeId, Refresh);
            }
        }, _ => Selected is not null);
        PreviousPageCommand = new RelayCommand(async _ => await GoToPageAsync(_pageIndex - 1),
            _ => _pageIndex > 0 && !_isLoading);
        NextPageCommand = new RelayCommand(async _ => await GoToPageAsync(_pageIndex + 1),
            _ => _pageIndex + 1 < PageCount && !_isLoading);

        // Placeholder "all kinds" option with a null kind. It is replaced by the counted options
        // after the first load.
        _kind = new AlertKindOption(null, "Toutes les alertes");
        KindOptions.Add(_kind);

        // Started without awaiting. LoadAsync catches its own errors and reports them through the
        // notification service.
        _ = LoadAsync();
    }

    public ObservableCollection<AlertKindOption> KindOptions { get; } = [];
    public ObservableCollection<AlertRow> Items { get; } = [];

    public string Caption => "Paie";
    public string Title => "Alertes du personnel";
    public string SearchPlaceholder => "Rechercher un salarié ou un mot du message…";

    public ICommand RefreshCommand { get; }
    public ICommand OpenCommand { get; }
    public ICommand PreviousPageCommand { get; }
    public ICommand NextPageCommand { get; }
    public ICommand ClearSearchCommand => new RelayCommand(_ => SearchText = string.Empty);

    public AlertKindOption Kind
    {
        get => _kind;
        set
        {
            // Null is ignored, so a binding that reports no selection while KindOptions is cleared
            // does not start a load.
            if (value is not null && Set(ref _kind, value))
            {
                _pageIndex = 0;
                _ = LoadAsync();
            }
        }
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (Set(ref _searchText, value ?? string.Empty))
            {
                _pageIndex = 0;
                _ = LoadAsync();
            }
        }
    }

    public AlertRow? Selected
    {
        get => _selected;
        set
        {
            if (Set(ref _selected, value))
            {
                // Prompts WPF to re-evaluate OpenCommand, whose availability depends on the
                // selection.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    /// <summary>
    /// With 3 matching alerts out of 10, it shows "3 / 10 alertes". With 10 out of 10, it shows "10
    /// alertes".
    /// </summary>
    public string CountLabel =>
        _total == 0 && _all == 0 ? "Aucune alerte"
        : _total == _all ? (_all == 1 ? "1 alerte" : $"{_all} alertes")
        : $"{_total} / {_all} alertes";

    /// <summary>
    /// Ceiling division with a floor of one page, for example 101 alerts gives (101 + 49) / 50 = 3
    /// pages.
    /// </summary>
    public int PageCount => Math.Max(1, (_total + PageSize - 1) / PageSize);

    /// <summary>
    /// On index 1 with 50 rows and 101 alerts, it shows "51–100 sur 101 · page 2 / 3".
    /// </summary>
    public string PageLabel => _total == 0
        ? "Aucune alerte"
        : $"{_pageIndex * PageSize + 1}–{_pageIndex * PageSize + Items.Count} sur {_total} · page {_pageIndex + 1} / {PageCount}";

    public bool IsEmpty => _loaded && Items.Count == 0;
    public string EmptyText => _all == 0
        ? "Aucune alerte : tout est à jour."
        : "Aucune alerte ne correspond à la recherche.";

    /// <summary>Nature d'une alerte en français.</summary>
    public static string KindLabel(EmployeeAlertKind kind) => kind switch
    {
        EmployeeAlertKind.Retirement => "Retraite",
        EmployeeAlertKind.MinimumWage => "SMIG",
        EmployeeAlertKind.MissingInformation => "Informations obligatoires",
        EmployeeAlertKind.MaternityReturn => "Reprise de maternité",
        EmployeeAlertKind.AnapecContractEnd => "Fin de contrat ANAPEC",
        _ => "RIB",
    };

    private void Refresh() => _ = LoadAsync();

    private Task GoToPageAsync(int index)
    {
        // Uses the page count from the last load, so an index out of range lands on the first or
        // last known page.
        _pageIndex = Math.Clamp(index, 0, PageCount - 1);
        return LoadAsync();
    }

    private async Task LoadAsync()
    {
        var version = ++_loadVersion;
        _isLoading = true;
        CommandManager.InvalidateRequerySuggested();
        try
        {
            var text = string.IsNullOrWhiteSpace(SearchText) ? null : SearchText.Trim();
            var result = await _service.GetAlertsPageAsync(Kind?.Kind, text,
                _pageIndex * PageSize, PageSize);
            // A newer load has started, so this result is dropped.
            if (version != _loadVersion)
            {
                return;
            }
            // Page vidée par la disparition d'une alerte : retour sur la
            // dernière page existante.
            if (result.Items.Count == 0 && result.Total > 0 && _pageIndex > 0)
            {
                // For example, on index 2 with the total now 100, (100 - 1) / 50 moves to index 1.
                _pageIndex = (result.Total - 1) / PageSize;
                result = await _service.GetAlertsPageAsync(Kind?.Kind, text,
                    _pageIndex * PageSize, PageSize);
                if (version != _loadVersion)
                {
                    return;
                }
            }

            _total = result.Total;
            _all = result.All;

            var wanted = Kind?.Kind;
            KindOptions.Clear();
            KindOptions.Add(new AlertKindOption(null, $"Toutes les alertes ({result.All})"));
            foreach (var count in result.Counts)
            {
                KindOptions.Add(new AlertKindOption(count.Kind, $"{KindLabel(count.Kind)} ({count.Count})"));
            }
            // Matches by kind value because every option is a new instance. If the kind no longer
            // has a count, it falls back to "all".
            var selected = KindOptions.FirstOrDefault(o => o.Kind == wanted) ?? KindOptions[0];
            // Writes the backing field directly so that the Kind setter does not start another
            // load.
            if (!ReferenceEquals(selected, _kind))
            {
                _kind = selected;
                OnPropertyChanged(nameof(Kind));
            }

            Items.Clear();
            foreach (var alert in result.Items)
            {
                Items.Add(new AlertRow(alert));
            }

            _loaded = true;
            OnPropertyChanged(nameof(CountLabel));
            OnPropertyChanged(nameof(PageLabel));
            OnPropertyChanged(nameof(IsEmpty));
            OnPropertyChanged(nameof(EmptyText));
        }
        catch (Exception ex)
        {
            // GetBaseException reports the innermost exception's message.
            _notifications.Error($"Les alertes n'ont pas pu être chargées : {ex.GetBaseException().Message}", Title);
        }
        finally
        {
            // Only the newest load clears the busy flag, so an older load finishing late cannot
            // re-enable commands while a newer one runs.
            if (version == _loadVersion)
            {
                _isLoading = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }
}
