// Stand-in du SDK de l'éditeur (Smartmill.Sdk) : seuls les membres que le client appelle.
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Smartmill.Sdk.Wpf.Utils.Extensions;

/// <summary>Ouverture des onglets de la fenêtre principale.</summary>
public static class DynamicTabHelper
{
    /// <summary>Rend l'onglet de clé <paramref name="key"/> s'il est déjà ouvert ; sinon l'ajoute avec cette vue.
    /// L'appelant le sélectionne.</summary>
    public static DynamicTabItem AddOrSelect(ObservableCollection<DynamicTabItem> tabs, UserControl content, string title,
        string key, bool canClose = true, string? iconPath = null)
    {
        if (tabs.FirstOrDefault(t => t.TabKey == key) is { } existing)
            return existing;

        var tab = new DynamicTabItem(tabs, content, title, key, canClose, iconPath);
        tabs.Add(tab);
        return tab;
    }
}
