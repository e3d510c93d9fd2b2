/*
 * Shows a read-only audit log filtered by a date range and a text. The constructor starts a first
 * load at once, and RefreshCommand reloads on demand. Both go through LoadAsync, which fetches the
 * entries from IAuditService, replaces the rows in Entries and raises CountLabel, since that label
 * is computed from Entries and has no change event of its own. IsLoading is set around each load
 * and disables RefreshCommand meanwhile.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Notifications;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Qui a fait quoi, quand. En consultation seule : le journal ne se modifie pas.
/// </summary>
public sealed class AuditLogViewModel : INotifyPropertyChanged
{
    private readonly IAuditService _audit;
    private readonly INotificationService _notifications;
    private bool _isLoading;

    /// <summary>
    /// The default range is the last 30 days up to today. Either end can be cleared, and LoadAsync
    /// then refuses with a warning instead of loading.
    /// </summary>
    private DateTime? _from = DateTime.Today.AddDays(-30);
    private DateTime? _to = DateTime.Today;
    private string _text = string.Empty;

    public event PropertyChangedEventHandler? PropertyChanged;

    public ObservableCollection<AuditRow> Entries { get; } = [];

    public AuditLogViewModel(IAuditService audit, INotificationService notifications)
    {
        _audit = audit;
        _notifications = notifications;
        RefreshCommand = new RelayCommand(async _ => await LoadAsync(), _ => !IsLoading);
        // The task is discarded on purpose: LoadAsync reports its own failures through the
        // notification service rather than throwing to the caller.
        _ = LoadAsync();
    }

    public DateTime? From
    {
        get => _from;
        set => Set(ref _from, value);
    }

    public DateTime? To
    {
        get => _to;
        set => Set(ref _to, value);
    }

    public string Text
    {
        get => _text;
        // Null becomes an empty string, so the text filter passed to the service is never null.
        set => Set(ref _text, value ?? string.Empty);
    }

    public bool IsLoading
    {
        get => _isLoading;
        private set
        {
            Set(ref _isLoading, value);
            // WPF re-asks RefreshCommand's CanExecute, which reads IsLoading, only when told to.
            // Without this call the button could stay disabled after a load.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>Le plafond est signalé : une période trop large tronquerait sans le dire.</summary>
    public string CountLabel => Entries.Count switch
    {
        0 => "Aucune opération",
        1 => "1 opération",
        >= 2_000 => "2 000 opérations (les plus récentes) : réduisez la période",
        _ => $"{Entries.Count} opérations",
    };

    public ICommand RefreshCommand { get; }

    private async Task LoadAsync()
    {
        if (From is null || To is null)
        {
            _notifications.Warning("Saisissez le début et la fin de la période.", title: "Journal d'audit");
            return;
        }

        IsLoading = true;
        try
        {
            // DateOnly.FromDateTime drops the time of day, so the range is sent as whole days.
            IReadOnlyList<AuditEntryDto> entries = await _audit.GetAsync(
                DateOnly.FromDateTime(From.Value),
                DateOnly.FromDateTime(To.Value),
                Text);
            // The old rows are cleared only once the fetch has succeeded, so on failure the
            // previous list stays on screen.
            Entries.Clear();
            foreach (AuditEntryDto entry in entries)
            {
                Entries.Add(new AuditRow(entry));
            }

            OnPropertyChanged(nameof(CountLabel));
        }
        catch (Exception exception)
        {
            _notifications.Error("Le journal n'a pas pu être chargé : " + exception.GetBaseException().Message, title: "Journal d'audit");
        }
        finally
        {
            IsLoading = false;
        }
    }

    private bool Set<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // An unchanged value returns false without raising PropertyChanged.
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    private void OnPropertyChanged(string? propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
