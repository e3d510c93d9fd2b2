using System;
using System.Collections.ObjectModel;

namespace QuadaNex.Client.Wpf.Services.Notifications;

/// <summary>Le service de notifications de l'interface.</summary>
public interface INotificationService
{
    /// <summary>Les notifications à afficher.</summary>
    ReadOnlyObservableCollection<Notification> Notifications { get; }

    /// <summary>Publie une notification.</summary>
    /// <param name="type">Le type.</param>
    /// <param name="message">Le message.</param>
    /// <param name="title">Un titre, ou null.</param>
    /// <param name="duration">La durée avant fermeture, ou null.</param>
    void Show(NotificationType type, string message, string? title = null, TimeSpan? duration = null);

    /// <summary>Publie une notification de succès.</summary>
    /// <param name="message">Le message.</param>
    /// <param name="title">Un titre, ou null.</param>
    /// <param name="duration">La durée avant fermeture.</param>
    void Success(string message, string? title = null, TimeSpan? duration = null);

    /// <summary>Publie une notification d'information.</summary>
    /// <param name="message">Le message.</param>
    /// <param name="title">Un titre, ou null.</param>
    /// <param name="duration">La durée avant fermeture.</param>
    void Information(string message, string? title = null, TimeSpan? duration = null);

    /// <summary>Publie un avertissement.</summary>
    /// <param name="message">Le message.</param>
    /// <param name="title">Un titre, ou null.</param>
    /// <param name="duration">La durée avant fermeture.</param>
    void Warning(string message, string? title = null, TimeSpan? duration = null);

    /// <summary>Publie une erreur.</summary>
    /// <param name="message">Le message.</param>
    /// <param name="title">Un titre, ou null.</param>
    /// <param name="duration">La durée avant fermeture.</param>
    void Error(string message, string? title = null, TimeSpan? duration = null);

    /// <summary>Ferme une notification.</summary>
    /// <param name="notification">La notification.</param>
    void Dismiss(Notification notification);

    /// <summary>Suspend la fermeture automatique.</summary>
    /// <param name="notification">La notification.</param>
    void Pause(Notification notification);

    /// <summary>Reprend la fermeture automatique.</summary>
    /// <param name="notification">La notification.</param>
    void Resume(Notification notification);
}
