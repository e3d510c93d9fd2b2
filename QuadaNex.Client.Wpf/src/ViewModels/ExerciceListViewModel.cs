/*
 * Lists exercices and the periods of the selected exercice, and exposes commands to create, close
 * and reopen exercices and to close or reopen periods. Every action goes through RunAsync.
 * RunAsync opens an optional busy scope and disables all commands through _isBusy. It then reports
 * success or failure as a notification, reloads the list and calls the onChanged callback.
 * LoadAsync rebuilds Items with the newest start first, restores the selection by Id and loads
 * that exercice's periods. Changing SelectedItem also reloads the periods, and LoadPeriodsAsync
 * drops any answer whose exercice is no longer selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Security;
using QuadaNex.Client.Wpf.Models;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Domain.Enums;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Gestion des exercices et de leurs périodes : liste, clôture/réouverture d'exercice,
/// clôture/réouverture de période.
/// </summary>
public sealed class ExerciceListViewModel : ObservableBase
{
    private const string ListTitle = "Exercices";

    private readonly IExerciceService _service;
    private readonly INotificationService _notifications;
    /// <summary>
    /// Invoked after every action run by RunAsync, once the reload is done, whether the action
    /// succeeded or failed.
    /// </summary>
    private readonly Action _onChanged;
    /// <summary>
    /// Optional; without it RunAsync shows no busy scope but still toggles _isBusy.
    /// </summary>
    private readonly IBusyService? _busy;

    private ExerciceListItem? _selectedItem;
    private PeriodDto? _selectedPeriod;
    private bool _isLoading;
    /// <summary>
    /// Written only by SetBusy; every command's CanExecute is false while it is set, so actions
    /// started from the commands cannot overlap.
    /// </summary>
    private bool _isBusy;

    /// <summary>Ouverture du formulaire de création d'exercice ; <c>false</c> pour renoncer.</summary>
    public Func<ExerciceDialogViewModel, bool>? ShowDialog { get; set; }

    /// <summary>
    /// Confirmation d'une opération irréversible ou à risque ; absente : l'opération est abandonnée.
    /// </summary>
    public Func<string, string, bool>? Confirm { get; set; }

    public ObservableCollection<ExerciceListItem> Items { get; } = new();
    public ObservableCollection<PeriodDto> Periods { get; } = new();

    public ExerciceListViewModel(
        IExerciceService service,
        INotificationService notifications,
        Action onChanged,
        ClientAccess access,
        IBusyService? busy = null)
    {
        _busy = busy;

        _service = service;
        _notifications = notifications;
        _onChanged = onChanged;

        // Gated only by _isBusy; a refresh requested during a load does nothing because of the
        // IsLoading guard in LoadAsync.
        RefreshCommand = new RelayCommand(async _ => { await LoadAsync(); }, _ => !_isBusy);

        NewCommand = new RelayCommand(
            async _ => { await NewAsync(); },
            _ => !_isBusy && access.Can(SecurityModule.Parameters, AccessRight.Modify));

        // Exercice close and reopen need Validate on Parameters, while creation needs only Modify;
        // with no selection both IsOpen tests yield false.
        CloseCommand = new RelayCommand(
            async _ => { await CloseAsync(); },
            _ => !_isBusy && (SelectedItem?.IsOpen ?? false)
                 && access.Can(SecurityModule.Parameters, AccessRight.Validate));

        ReopenCommand = new RelayCommand(
            async _ => { await ReopenAsync(); },
            _ => !_isBusy && (SelectedItem?.IsOpen == false)
                 && access.Can(SecurityModule.Parameters, AccessRight.Validate));

        ClosePeriodCommand = new RelayCommand(
            async _ => { await ChangePeriodAsync(PeriodAction.Close); },
            _ => !_isBusy && (SelectedPeriod?.IsOpen ?? false)
                 && access.Can(SecurityModule.Payroll, AccessRight.Validate));

        // Also requires the parent exercice to be open, so periods of a closed exercice stay
        // closed until the exercice is reopened.
        ReopenPeriodCommand = new RelayCommand(
            async _ => { await ChangePeriodAsync(PeriodAction.Reopen); },
            _ => !_isBusy && (SelectedPeriod?.IsOpen == false)
                 && (SelectedItem?.IsOpen ?? false)
                 && access.Can(SecurityModule.Payroll, AccessRight.Validate));

        // Not awaited; LoadAsync catches and reports its own exceptions, so none is lost in the
        // discarded task.
        _ = LoadAsync();
    }

    /// <summary>Exercice sélectionné ; ses périodes sont rechargées.</summary>
    public ExerciceListItem? SelectedItem
    {
        get => _selectedItem;
        set
        {
            // Set returns false for an unchanged value, which skips a needless period reload and
            // requery.
            if (!Set(ref _selectedItem, value)) return;
            // Not awaited; if the selection changes again before the server answers,
            // LoadPeriodsAsync discards this result.
            _ = LoadPeriodsAsync();
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>Période sélectionnée.</summary>
    public PeriodDto? SelectedPeriod
    {
        get => _selectedPeriod;
        set
        {
            if (!Set(ref _selectedPeriod, value)) return;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public bool IsLoading
    {
        get => _isLoading;
        // EmptyMessage is re-raised only here, not when Items changes, so it is refreshed at the
        // start and end of each load.
        private set { if (Set(ref _isLoading, value)) OnPropertyChanged(nameof(EmptyMessage)); }
    }

    public string Caption => "Dossier";
    public string Title => ListTitle;

    /// <summary>
    /// Null while loading, so the empty message never flashes during the first load.
    /// </summary>
    public string? EmptyMessage => !IsLoading && Items.Count == 0
        ? "Aucun exercice pour le moment. Cliquez sur « Nouvel exercice » pour ouvrir le premier."
        : null;

    public ICommand RefreshCommand { get; }
    public ICommand NewCommand { get; }
    public ICommand CloseCommand { get; }
    public ICommand ReopenCommand { get; }
    public ICommand ClosePeriodCommand { get; }
    public ICommand ReopenPeriodCommand { get; }

    #region Actions

    private async Task NewAsync()
    {
        // Nouvel exercice contigu : il commence le lendemain de la fin du dernier exercice.
        ExerciceListItem? last = Items.FirstOrDefault(i => i.IsOpen);
        // Items are sorted newest start first, so last is the most recent open exercice. The start
        // is the latest EndDate of all items plus one day; for example, an end on 31 December
        // gives 1 January. With no items, the start is 1 January of the current year.
        DateTime start = Items.Count == 0
            ? new DateTime(DateTime.Today.Year, 1, 1)
            : Items.Max(i => i.EndDate).AddDays(1);

        var dialog = new ExerciceDialogViewModel(last?.Exercice, start);
        // A missing ShowDialog gives null and a cancelled form gives false; both abandon the
        // creation.
        if (ShowDialog?.Invoke(dialog) != true) return;

        await RunAsync(async () =>
        {
            var result = await _service.CreateAsync(dialog.ToCommand());
            _notifications.Success(Describe(result), ListTitle);
        },
        failure: "L'exercice n'a pas pu être ouvert");
    }

    private async Task CloseAsync()
    {
        // The selection is copied before any await, so the service call and the messages target
        // this exercice even if the user selects another meanwhile.
        ExerciceListItem? selected = SelectedItem;
        // Rechecked because the command's CanExecute may be stale when it runs.
        if (selected is null || !selected.IsOpen) return;

        if (Confirm?.Invoke(
                $"Clôturer « {selected.Label} » ? Tous ses bulletins doivent être validés ; " +
                "ses périodes seront clôturées avec lui.", ListTitle) != true)
            return;

        await RunAsync(async () =>
        {
            var result = await _service.CloseAsync(new CloseExerciceCommand(selected.Id));
            _notifications.Success(Describe(result), ListTitle);
        },
        failure: "L'exercice n'a pas pu être clôturé");
    }

    private async Task ReopenAsync()
    {
        ExerciceListItem? selected = SelectedItem;
        if (selected is null || selected.IsOpen) return;

        // Because of the sort, this is the newest open exercice, and the confirmation warns that
        // it will be closed. The success message reports what the service returned in
        // result.Closed.
        ExerciceListItem? openOne = Items.FirstOrDefault(i => i.IsOpen);
        string message =
            $"Rouvrir « {selected.Label} » ? Ses périodes sont rouvertes et ses bulletins " +
            "(même repris de Smart-paie) peuvent être remis à « calculé », modifiés et " +
            "recalculés par Nova." +
            (openOne is null ? string.Empty : $"\n« {openOne.Label} » sera clôturé (tous ses bulletins doivent être validés).");

        if (Confirm?.Invoke(message, ListTitle) != true) return;

        await RunAsync(async () =>
        {
            var result = await _service.ReopenAsync(new ReopenExerciceCommand(selected.Id));
            _notifications.Success(
                result.Closed is { } closed
                    ? $"« {selected.Label} » rouvert, « {closed.Label} » clôturé."
                    : $"« {selected.Label} » rouvert.",
                ListTitle);
        },
        failure: "L'exercice n'a pas pu être rouvert");
    }

    private async Task ChangePeriodAsync(PeriodAction action)
    {
        PeriodDto? period = SelectedPeriod;
        // There is no confirmation and no IsOpen recheck here; the label in the notification comes
        // from the service's answer.
        if (period is null) return;

        await RunAsync(async () =>
        {
            var changed = await _service.ChangePeriodStatusAsync(period.Id, action);
            _notifications.Success(
                action == PeriodAction.Close ? $"{changed.Label} clôturé." : $"{changed.Label} rouvert.",
                ListTitle);
        },
        failure: action == PeriodAction.Close ? "La période n'a pas pu être clôturée" : "La période n'a pas pu être rouverte");
    }

    /// <summary>
    /// Arms are tested in order, so the case with both Opened and Closed must come first; a null
    /// result reaches only the discard arm. Example: Opened A with 12 periods and Closed B gives "«
    /// B » clôturé, « A » ouvert (12 périodes)."
    /// </summary>
    private static string Describe(ExerciceChangeDto? result) => result switch
    {
        { Opened: { } opened, Closed: { } closed } =>
            $"« {closed.Label} » clôturé, « {opened.Label} » ouvert ({result.PeriodsCreated} périodes).",
        { Opened: { } opened } =>
            $"« {opened.Label} » ouvert ({result.PeriodsCreated} périodes).",
        { Closed: { } closed } =>
            $"« {closed.Label} » clôturé.",
        _ => "Exercice mis à jour.",
    };

    #endregion

    #region Chargement

    private async Task RunAsync(Func<Task> action, string failure)
    {
        // Started first and disposed in the outer finally, so the busy scope ends even if
        // LoadAsync or _onChanged throws.
        System.IDisposable? working = _busy?.Begin("Mise à jour des exercices et des périodes…");
        try
        {
            SetBusy(true);
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                // The error is reported, not rethrown; GetBaseException shows the innermost cause
                // rather than a wrapper's message.
                _notifications.Error($"{failure} : {ex.GetBaseException().Message}", ListTitle);
            }
            finally
            {
                // _isBusy is cleared before the reload so the commands become available as soon as
                // the action ends.
                SetBusy(false);
            }

            // Runs after failures too, so the list reflects the server state either way.
            await LoadAsync();
            _onChanged();
        }
        finally
        {
            working?.Dispose();
        }
    }

    private async Task LoadAsync()
    {
        // A second call during a load returns immediately and is not queued.
        if (IsLoading) return;
        IsLoading = true;
        try
        {
            var exercices = await _service.GetExercicesAsync();

            // New ExerciceListItem instances replace the old ones, so the selection is matched
            // back by Id.
            Guid? selectedId = SelectedItem?.Id;
            Items.Clear();
            foreach (var exercice in exercices.OrderByDescending(e => e.StartDate))
                Items.Add(new ExerciceListItem(exercice));

            // Fallback order is the same Id, then the newest open exercice, then the newest
            // exercice; the result is null for an empty list.
            ExerciceListItem? selected = Items.FirstOrDefault(i => i.Id == selectedId) ?? Items.FirstOrDefault(i => i.IsOpen) ?? Items.FirstOrDefault();
            SelectedItem = selected;
            // The setter may already have started a period load; awaiting here ensures the periods
            // are present before IsLoading is cleared.
            await LoadPeriodsAsync();
        }
        catch (Exception ex)
        {
            _notifications.Error($"La liste n'a pas pu être chargée : {ex.GetBaseException().Message}", ListTitle);
        }
        finally
        {
            IsLoading = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    private async Task LoadPeriodsAsync()
    {
        try
        {
            ExerciceListItem? requested = SelectedItem;
            IReadOnlyList<PeriodDto> periods = requested is { } selected
                ? await _service.GetPeriodsAsync(selected.Id)
                : Array.Empty<PeriodDto>();
            // The reference comparison treats an item rebuilt by a reload as a different
            // selection, so the answer for an outdated selection is dropped.
            if (!ReferenceEquals(requested, SelectedItem)) return;

            Guid? selectedId = SelectedPeriod?.Id;
            Periods.Clear();
            foreach (var period in periods)
                Periods.Add(period);
            
            // The period selection is kept by Id; it becomes null when that period is absent,
            // which disables both period commands.
            SelectedPeriod = Periods.FirstOrDefault(p => p.Id == selectedId);
        }
        catch (Exception ex)
        {
            _notifications.Error($"Les périodes n'ont pas pu être chargées : {ex.GetBaseException().Message}", ListTitle);
        }
    }

    private void SetBusy(bool busy)
    {
        // Every CanExecute reads this flag; InvalidateRequerySuggested makes WPF query them again.
        _isBusy = busy;
        CommandManager.InvalidateRequerySuggested();
    }

    #endregion
}
