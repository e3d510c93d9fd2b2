/*
 * Wraps one settings page behind a factory, so the page is built, wired and refreshed only when it
 * is first displayed, and passes on the page's HasChanges notifications as its own.
 */
using System.ComponentModel;

namespace QuadaNex.Client.Wpf.ViewModels.Parameters;

/// <summary>
/// Une rubrique du paramétrage : page créée à son premier affichage.
/// </summary>
public sealed class ParameterSection : INotifyPropertyChanged
{
    private readonly Func<IParameterPage> _createPage;
    private IParameterPage? _page;

    public ParameterSection(string group, string title, Func<IParameterPage> createPage)
    {
        _createPage = createPage;
        Group = group;
        Title = title;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Groupe du barreau latéral (Paie, Organisation, Adresses, Calendrier, Législation…).</summary>
    public string Group { get; }

    public string Title { get; }

    public IParameterPage Page
    {
        get
        {
            if (_page is not null) return _page;
            _page = _createPage();
            // Only HasChanges changes are re-raised, under this object's name, so a binding on the
            // section follows pending edits. The page is refreshed here once, and later reads
            // return the cached instance without reloading it.
            _page.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(IParameterPage.HasChanges)) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasChanges)));
            };
            _page.RefreshCommand.Execute(null);
            return _page;
        }
    }

    /// <summary>
    /// Stays false until the page has been opened at least once.
    /// </summary>
    public bool HasChanges => _page?.HasChanges == true;
}
