namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>La gravité d'une alerte, pour le tableau de bord.</summary>
public enum DashboardAlertLevel
{
    /// <summary>Une information.</summary>
    Info,
    /// <summary>Un avertissement.</summary>
    Warning,
    /// <summary>Une anomalie.</summary>
    Danger,
}
