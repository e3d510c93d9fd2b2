namespace QuadaNex.Client.Wpf.Services.Navigation;

/// <summary>
/// Préférences de navigation d'un dossier : les vues mises en favori, dans l'ordre choisi.
/// Null : rien d'enregistré, les favoris par défaut s'appliquent ; vide : aucun favori.
/// </summary>
public sealed record NavigationPreferences(IReadOnlyList<string>? Favorites);
