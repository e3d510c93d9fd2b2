using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace QuadaNex.Client.Wpf.Services.Notifications;

/// <summary>
/// Les notifications de l'interface : chaque message se ferme seul après sa durée, le survol
/// suspend le compte à rebours et la fermeture laisse le temps de l'animation de sortie.
/// Tout se passe sur le fil de l'interface.
/// </summary>
public sealed class NotificationService : INotificationService
{
    /// <summary>Durée d'affichage quand l'appelant n'en donne pas.</summary>
    private static readonly TimeSpan DefaultDuration = TimeSpan.FromSeconds(6);

    /// <summary>Durée de l'animation de sortie, avant le retrait de la liste.</summary>
    private static readonly TimeSpan ClosingDelay = TimeSpan.FromMilliseconds(300);

    private readonly ObservableCollection<Notification> _items = [];

    public NotificationService() => Notifications = new ReadOnlyObservableCollection<Notification>(_items);

    /// <inheritdoc />
    public ReadOnlyObservableCollection<Notification> Notifications { get; }

    /// <inheritdoc />
    public void Show(NotificationType type, string message, string? title = null, TimeSpan? duration = null) =>
        OnUi(() =>
        {
            var notification = new Notification(type, title ?? DefaultTitle(type), message, duration ?? DefaultDuration);
            _items.Add(notification);
            Start(notification, notification.Duration);
        });

    /// <inheritdoc />
    public void Success(string message, string? title = null, TimeSpan? duration = null) =>
        Show(NotificationType.Success, message, title, duration);

    /// <inheritdoc />
    public void Information(string message, string? title = null, TimeSpan? duration = null) =>
        Show(NotificationType.Information, message, title, duration);

    /// <inheritdoc />
    public void Warning(string message, string? title = null, TimeSpan? duration = null) =>
        Show(NotificationType.Warning, message, title, duration);

    /// <inheritdoc />
    public void Error(string message, string? title = null, TimeSpan? duration = null) =>
        Show(NotificationType.Error, message, title, duration);

    /// <inheritdoc />
    public void Dismiss(Notification notification) =>
        OnUi(() =>
        {
            if (notification.IsClosing || !_items.Contains(notification))
            {
                return;
            }

            notification.Timer?.Stop();
            notification.Timer = null;
            // IsClosing lance l'animation de sortie ; le retrait vient après elle.
            notification.IsClosing = true;
            var removal = new DispatcherTimer { Interval = ClosingDelay };
            removal.Tick += (_, _) =>
            {
                removal.Stop();
                _items.Remove(notification);
            };
            removal.Start();
        });

    /// <inheritdoc />
    public void Pause(Notification notification) =>
        OnUi(() =>
        {
            if (notification.Timer is not { IsEnabled: true } timer)
            {
                return;
            }

            timer.Stop();
            // Le temps déjà écoulé est retiré : la reprise rend ce qui restait.
            var left = notification.Remaining - (DateTime.UtcNow - notification.StartedAt);
            notification.Remaining = left > TimeSpan.Zero ? left : TimeSpan.Zero;
        });

    /// <inheritdoc />
    public void Resume(Notification notification) =>
        OnUi(() =>
        {
            if (notification.IsClosing || notification.Timer is not { IsEnabled: false })
            {
                return;
            }

            Start(notification, notification.Remaining);
        });

    /// <summary>Démarre (ou reprend) le compte à rebours d'une notification.</summary>
    private void Start(Notification notification, TimeSpan remaining)
    {
        notification.Timer?.Stop();
        var timer = new DispatcherTimer { Interval = remaining };
        timer.Tick += (_, _) => Dismiss(notification);
        notification.Timer = timer;
        notification.StartedAt = DateTime.UtcNow;
        notification.Remaining = remaining;
        timer.Start();
    }

    private static string DefaultTitle(NotificationType type) => type switch
    {
        NotificationType.Success => "Terminé",
        NotificationType.Warning => "Attention",
        NotificationType.Error => "Erreur",
        _ => "Information",
    };

    /// <summary>Exécute sur le fil de l'interface (les appelants viennent aussi de tâches de fond).</summary>
    private static void OnUi(Action action)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher is null || dispatcher.CheckAccess())
        {
            action();
        }
        else
        {
            dispatcher.BeginInvoke(action);
        }
    }
}
