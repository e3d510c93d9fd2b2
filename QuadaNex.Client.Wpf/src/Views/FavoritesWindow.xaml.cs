using System.Windows;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Views;

/// <summary>Choix des raccourcis favoris parmi les écrans que l'utilisateur peut ouvrir.</summary>
public partial class FavoritesWindow : Window
{
    private readonly List<Choice> _choices;

    public FavoritesWindow(IReadOnlyList<FavoriteShortcut> candidates, List<string> selected)
    {
        InitializeComponent();
        _choices = candidates
            .Select(c => new Choice(c.ViewName, c.Title) { IsSelected = selected.Contains(c.ViewName, StringComparer.OrdinalIgnoreCase) })
            .ToList();
        Choices.ItemsSource = _choices;
        Selected = selected;
    }

    /// <summary>Les noms de vues retenus, dans l'ordre de la liste.</summary>
    public IReadOnlyList<string> Selected { get; private set; }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        Selected = _choices.Where(c => c.IsSelected).Select(c => c.ViewName).ToList();
        DialogResult = true;
    }

    /// <summary>Une ligne cochable ; la case est liée à IsSelected.</summary>
    public sealed class Choice(string viewName, string title)
    {
        public string ViewName { get; } = viewName;
        public string Title { get; } = title;
        public bool IsSelected { get; set; }
    }
}
