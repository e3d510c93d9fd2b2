namespace QuadaNex.Client.Wpf.ViewModels
{
    /// <summary>
    /// Raccourci posé sur le tableau de bord. <c>ViewName</c> désigne la vue à ouvrir.
    /// </summary>
    public sealed record FavoriteShortcut(string ViewName, string Title);

    /// <summary>Alerte affichée sur le tableau de bord.</summary>
    public sealed record DashboardAlert(DashboardAlertLevel Level, string Title, string Detail);
}
