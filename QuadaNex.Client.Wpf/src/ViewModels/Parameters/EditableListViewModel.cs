using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using QuadaNex.Application.Security;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Notifications;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels.Parameters;

/// <summary>
/// A parameters page edited as a list of rows.
/// Each page says what a row is, how it is loaded, checked, saved and described ; this class
/// owns the rest.
/// </summary>
public abstract class EditableListViewModel<TRow> : IEditableListPage, IParameterPage, INotifyPropertyChanged
    where TRow : class, IEditableRow
{
    private readonly ClientAccess _access;
    private bool _isBusy;

    protected EditableListViewModel(INotificationService notifications, ClientAccess access)
    {
        _access = access;
        Notifications = notifications;

        Rows.CollectionChanged += OnRowsChanged;

        // Adding needs no busy check beyond the command's own: a new row is dirty only in memory
        // until the next save.
        AddCommand = new RelayCommand(_ => Rows.Add(CreateRow()), _ => !_isBusy && CanModify && ShowsAdd);
        // Save stays disabled while nothing is dirty, so an unchanged page never calls the server.
        SaveCommand = new RelayCommand(async _ => await SaveAsync(), _ => !_isBusy && HasChanges && CanModify);
        RefreshCommand = new RelayCommand(async _ => await LoadAsync(), _ => !_isBusy);
        // The parameter comes from the view; the predicate checks it is a row of this page before
        // the cast in the action.
        DeleteCommand = new RelayCommand(
            async row => await DeleteAsync((TRow)row!),
            row => !_isBusy && row is TRow && CanDelete);
    }

    /// <inheritdoc />
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>The title of the page.</summary>
    public abstract string Title { get; }

    /// <summary>The line shown under the title.</summary>
    public abstract string Subtitle { get; }

    /// <summary>The rows, edited as a master list in the central table.</summary>
    public ObservableCollection<TRow> Rows { get; } = [];

    /// <summary>True when the user may change the parameters.</summary>
    public bool CanModify => _access.Can(SecurityModule.Parameters, AccessRight.Modify);

    /// <inheritdoc />
    public bool IsReadOnly => !CanModify;

    /// <summary>True when the user may delete parameters.</summary>
    public bool CanDelete => _access.Can(SecurityModule.Parameters, AccessRight.Delete);

    /// <inheritdoc />
    public bool IsEditable => true;

    /// <summary>False on the pages where no row may be added.</summary>
    public virtual bool ShowsAdd => true;

    /// <summary>True when at least one row was changed since the last save.</summary>
    public bool HasChanges => Rows.Any(r => r.IsDirty);

    public ICommand AddCommand { get; }

    public ICommand SaveCommand { get; }

    public ICommand RefreshCommand { get; }

    public ICommand DeleteCommand { get; }

    protected INotificationService Notifications { get; }

    /// <summary>Creates a new, empty row.</summary>
    protected abstract TRow CreateRow();

    /// <summary>Loads the rows from the server.</summary>
    protected abstract Task<IEnumerable<TRow>> LoadRowsAsync();

    /// <summary>Returns why the row is invalid, or null when it may be saved.</summary>
    protected abstract string? Check(TRow row);

    /// <summary>Saves one row.</summary>
    protected abstract Task SaveRowAsync(TRow row);

    /// <summary>Deletes one row ; false when the server kept it.</summary>
    protected abstract Task<bool> DeleteRowAsync(TRow row);

    /// <summary>Names the row in messages.</summary>
    protected abstract string Describe(TRow row);

    /// <inheritdoc />
    public string Describe(object row) => row is TRow typed ? Describe(typed) : string.Empty;

    private async Task LoadAsync()
    {
        // Reloading replaces every row, so dirty edits are lost; the user is told before they
        // disappear.
        if (HasChanges && Rows.Count > 0)
        {
            Notifications.Information("Les modifications non enregistrées ont été abandonnées.", Title);
        }

        await RunAsync(async () =>
        {
            // Rows are cleared only after the load succeeds, so a failed load leaves the current
            // list on screen.
            var loaded = await LoadRowsAsync();
            Rows.Clear();
            foreach (var row in loaded)
            {
                Rows.Add(row);
            }
        }, "La liste n'a pas pu être chargée");
    }

    /// <summary>
    /// Commits the pending edits, then checks, then saves : an invalid row must never reach
    /// the server, and the user must be told why nothing happened.
    /// </summary>
    private async Task SaveAsync()
    {
        // A cell still being edited is not yet in its row; committing first makes its change count
        // as dirty and be checked.
        PendingEdits.Commit();

        var changed = Rows.Where(r => r.IsDirty).ToList();
        // Only the first error is shown, and no row is saved while any changed row is invalid.
        var rejected = changed.Select(Check).FirstOrDefault(error => error is not null);
        if (rejected is not null)
        {
            Notifications.Warning(rejected, Title);
            return;
        }

        var saved = 0;
        await RunAsync(async () =>
        {
            foreach (var row in changed)
            {
                // Rows are saved one by one; if one fails, the earlier ones stay saved and clean,
                // the failing one and the rest stay dirty.
                await SaveRowAsync(row);
                row.IsDirty = false;
                saved++;
            }
        }, "L'enregistrement a échoué");

        // After a partial failure the count still reports the rows that did reach the server.
        if (saved > 0)
        {
            Notifications.Success(saved == 1 ? "1 ligne enregistrée." : $"{saved} lignes enregistrées.", Title);
        }

        // Raised even when nothing was saved, so the save button reflects the rows left dirty.
        OnChangesChanged();
    }

    private async Task DeleteAsync(TRow row)
    {
        // An unsaved row was never on the server : it only leaves the list.
        if (row.IsNew)
        {
            Rows.Remove(row);
            return;
        }

        // Null means the call failed and the error was already shown; false means the server kept
        // the row.
        bool? deleted = null;
        await RunAsync(async () =>
        {
            deleted = await DeleteRowAsync(row);
            if (deleted == true)
            {
                Rows.Remove(row);
            }
        }, $"« {Describe(row)} » n'a pas pu être supprimé");

        if (deleted == true)
        {
            Notifications.Success($"« {Describe(row)} » supprimé.", Title);
        }
        else if (deleted == false)
        {
            // The server kept it because a payslip still refers to it, and deactivated it instead.
            Notifications.Information(
                $"« {Describe(row)} » figure sur des bulletins : il a été désactivé, pas supprimé.", Title);
            // Reloads to show the deactivated state sent by the server.
            await LoadAsync();
        }
    }

    /// <summary>Runs an action with the busy flag and a readable error, whatever fails.</summary>
    private async Task RunAsync(Func<Task> action, string failure)
    {
        // Every command's predicate reads this flag; the requery makes the buttons grey out at
        // once.
        _isBusy = true;
        CommandManager.InvalidateRequerySuggested();
        try
        {
            await action();
        }
        catch (Exception ex)
        {
            // The message of the base exception is shown to the user.
            Notifications.Error($"{failure} : {ex.GetBaseException().Message}", Title);
        }
        finally
        {
            // Cleared in finally so a failure never leaves the page locked.
            _isBusy = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// Each row is watched only while it is in the list; Clear raises a reset with no old items, so
    /// cleared rows keep this handler.
    /// </summary>
    private void OnRowsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.OldItems is not null)
        {
            foreach (TRow row in e.OldItems)
            {
                row.PropertyChanged -= OnRowChanged;
            }
        }

        if (e.NewItems is not null)
        {
            foreach (TRow row in e.NewItems)
            {
                row.PropertyChanged += OnRowChanged;
            }
        }

        OnChangesChanged();
    }

    private void OnRowChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only the dirty flag changes HasChanges; other edits set it themselves.
        if (e.PropertyName == nameof(IEditableRow.IsDirty))
        {
            OnChangesChanged();
        }
    }

    private void OnChangesChanged()
    {
        OnPropertyChanged(nameof(HasChanges));
        CommandManager.InvalidateRequerySuggested();
    }

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
