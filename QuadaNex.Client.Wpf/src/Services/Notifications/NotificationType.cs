namespace QuadaNex.Client.Wpf.Services.Notifications;

/// <summary>Le type d'une notification.</summary>
public enum NotificationType
{
    /// <summary>Une opération a abouti.</summary>
    Success,
    /// <summary>Information sans conséquence.</summary>
    Information,
    /// <summary>Quelque chose appelle l'attention sans être une erreur.</summary>
    Warning,
    /// <summary>Une opération a échoué.</summary>
    Error,
}
