using Microsoft.Win32;
using QuadaNex.Client.Wpf.Services.Navigation;

namespace QuadaNex.Client.Tests.Navigation;

/// <summary>
/// Les favoris de navigation, rangés par dossier dans le Registre de l'utilisateur Windows. Le
/// Registre n'existe que sous Windows : ailleurs le test est sauté. Leur application au menu
/// (AppViewModel) touche des types WPF et ne se charge pas hors Windows.
/// </summary>
public sealed class NavigationStoreTests
{
    [WindowsFact]
    public void Favourites_are_kept_per_company()
    {
        var atlas = Guid.NewGuid();
        try
        {
            // Rien d'enregistré : null, les favoris par défaut s'appliqueront.
            Assert.Null(NavigationStore.Load(atlas).Favorites);
            NavigationStore.SetFavorites(atlas, ["Payslips", "Employees"]);
            Assert.Equal(["Payslips", "Employees"], NavigationStore.Load(atlas).Favorites!);
            Assert.Null(NavigationStore.Load(Guid.NewGuid()).Favorites);
            // Une liste vide reste « aucun favori », distincte de « rien d'enregistré ».
            NavigationStore.SetFavorites(atlas, []);
            Assert.Empty(NavigationStore.Load(atlas).Favorites!);
        }
        finally
        {
            using var key = Registry.CurrentUser.OpenSubKey(@"Software\QuadaNex\Client\Favorites", writable: true);
            key?.DeleteValue(atlas.ToString(), throwOnMissingValue: false);
        }
    }

    /// <summary>Un test qui ne tourne que sous Windows.</summary>
    private sealed class WindowsFactAttribute : FactAttribute
    {
        public WindowsFactAttribute()
        {
            if (!OperatingSystem.IsWindows())
                Skip = "Le Registre de Windows n'existe que sous Windows.";
        }
    }
}
