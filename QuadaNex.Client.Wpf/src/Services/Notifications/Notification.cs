using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using QuadaNex.Client.Wpf.Services.Navigation;

namespace QuadaNex.Client.Wpf.Services.Notifications;

/// <summary>
/// Un message affiché dans la boîte de notifications.
/// </summary>
public sealed class Notification : INotifyPropertyChanged
{
    /// <summary>
    /// Backs IsClosing so each assignment can raise PropertyChanged.
    /// </summary>
    private bool _isClosing;

    internal Notification(NotificationType type, string title, string message, TimeSpan duration)
    {
        Type = type;
        Title = title;
        Message = message;
        Duration = duration;
    }

    /// <summary>Le type (info / réussite / alerte / erreur).</summary>
    public NotificationType Type { get; }
    /// <summary>Le titre.</summary>
    public string Title { get; }
    /// <summary>Le texte.</summary>
    public string Message { get; }
    /// <summary>La durée d'affichage avant la fermeture automatique.</summary>
    public TimeSpan Duration { get; }

    /// <summary>True pendant l'animation de fermeture — sortie comprise.</summary>
    public bool IsClosing
    {
        get => _isClosing;
        internal set
        {
            _isClosing = value;
            // The event is raised on every assignment, even when the value does not change.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsClosing)));
        }
    }

    /// <summary>
    /// Held on the notification so the countdown can be stopped or restarted for this message
    /// alone.
    /// </summary>
    internal DispatcherTimer? Timer { get; set; }

    /// <summary>Le moment où le compte à rebours a démarré ou repris — pour mettre en pause le survol sans perdre le temps restant.</summary>
    internal DateTime StartedAt { get; set; }

    /// <summary>Le temps qu'il restait quand la notification s'est de nouveau affichée (même en fenêtre masquée) : à la réouverture on rend ce qui restait, on ne repart pas à zéro.</summary>
    internal TimeSpan Remaining { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;
}
