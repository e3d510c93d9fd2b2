using Microsoft.Win32;

namespace QuadaNex.Client.Wpf.Services.Navigation;

/// <summary>
/// Favoris de navigation, par dossier, dans le Registre de l'utilisateur Windows (HKCU) comme
/// les autres préférences du poste. Sans dossier ouvert, ils sont rangés sous une clé commune.
/// </summary>
public static class NavigationStore
{
    /// <summary>Sous-clé de celle de <see cref="ClientPreferences"/>.</summary>
    private const string KeyPath = @"Software\QuadaNex\Client\Favorites";

    /// <summary>Nom de la valeur quand aucun dossier n'est ouvert.</summary>
    private const string NoCompanyValue = "Default";

    /// <summary>Les préférences enregistrées pour un dossier (ou sans dossier).</summary>
    public static NavigationPreferences Load(Guid? companyId)
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(KeyPath);
            // Une valeur absente (ou d'un autre type) se lit comme « rien d'enregistré ».
            return new NavigationPreferences(key?.GetValue(ValueName(companyId)) as string[]);
        }
        catch (Exception exception) when (exception is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            return new NavigationPreferences(null);
        }
    }

    /// <summary>Enregistre les favoris d'un dossier et rend les préférences ainsi enregistrées.</summary>
    public static NavigationPreferences SetFavorites(Guid? companyId, IReadOnlyList<string> viewNames)
    {
        var favorites = viewNames.ToArray();
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(KeyPath);
            key.SetValue(ValueName(companyId), favorites, RegistryValueKind.MultiString);
        }
        catch (Exception exception) when (exception is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            // Le choix vaut pour la session même si le Registre refuse de le garder.
        }

        return new NavigationPreferences(favorites);
    }

    private static string ValueName(Guid? companyId) => companyId?.ToString() ?? NoCompanyValue;
}
