using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using System.Windows.Input;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Infrastructure.Communes;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Import des villes et communes, par ville, depuis le catalogue livré en dur par
/// <c>QuadaNex.Infrastructure.Communes.CommuneCatalog</c>.
/// </summary>
public sealed class CommuneImportViewModel : ObservableBase
{
    private readonly IParametersService _parameters;
    /// <summary>
    /// The list and all counters come from this one catalogue instance, so the Subtitle and Summary
    /// figures match what is sent.
    /// </summary>
    private readonly IReadOnlyList<MunicipalityImportRow> _catalogue = CommuneCatalog.All;
    private string? _message;
    private bool _isBusy;

    private bool _importAll = true;
    private string _search = string.Empty;

    /// <summary>Dérivées du catalogue, pour que la liste et les compteurs ne puissent pas diverger.</summary>
    public ObservableCollection<CommuneChoice> Cities { get; } = [];

    public CommuneImportViewModel(IParametersService parameters)
    {
        _parameters = parameters;

        // Une case cochée ou décochée à la main relance le récapitulatif.
        foreach ((string city, int communes) in CommuneCatalog.Cities(_catalogue))
        {
            var choice = new CommuneChoice(city, communes);
            // Each choice is watched so that ticking a box updates Summary and re-enables or
            // disables Import.
            choice.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(CommuneChoice.IsSelected))
                {
                    Refresh();
                }
            };
            Cities.Add(choice);
        }

        CitiesView = CollectionViewSource.GetDefaultView(Cities);
        CitiesView.Filter = item => item is CommuneChoice c
            && (_search.Length == 0 || Fold(c.City).Contains(Fold(_search), StringComparison.Ordinal));

        ImportCommand = new RelayCommand(
            async _ => await ImportAsync(),
            _ => !_isBusy && (ImportAll || Cities.Any(c => c.IsSelected)));
    }

    /// <summary>Le résultat de l'import, remonté à la vue qui l'a lancé.</summary>
    public event EventHandler<ImportMunicipalitiesResultDto>? Imported;

    public string Title => "Importer les villes et communes";

    /// <summary>La liste des villes, filtrée par la recherche.</summary>
    public ICollectionView CitiesView { get; }

    public ICommand ImportCommand { get; }

    public string Subtitle =>
        $"Le catalogue de la DGI compte {Cities.Count} villes et {_catalogue.Count} communes. Ce qui figure déjà dans le paramétrage n'est ni modifié ni dupliqué.";

    /// <summary>« Importer toutes les villes et communes », par défaut.</summary>
    public bool ImportAll
    {
        get => _importAll;
        set
        {
            if (Set(ref _importAll, value))
            {
                // ImportSelected is the inverse of ImportAll and has no field of its own, so it
                // must be announced here for the radio buttons.
                OnPropertyChanged(nameof(ImportSelected));
                Refresh();
            }
        }
    }

    /// <summary>« Importer uniquement les villes et communes cochées ».</summary>
    public bool ImportSelected
    {
        get => !_importAll;
        set => ImportAll = !value;
    }

    public string Search
    {
        get => _search;
        set
        {
            if (Set(ref _search, value ?? string.Empty))
            {
                // The filter reads _search, so the view must be re-filtered after each change.
                CitiesView.Refresh();
            }
        }
    }

    public string? Message
    {
        get => _message;
        private set => Set(ref _message, value);
    }

    /// <summary>Ce qui sera ajouté, selon le choix en cours.</summary>
    public string Summary
    {
        get
        {
            if (ImportAll)
            {
                return $"{Cities.Count} villes et {_catalogue.Count} communes seront ajoutées.";
            }

            List<CommuneChoice> chosen = Cities.Where(c => c.IsSelected).ToList();
            return chosen.Count == 0
                ? "Cochez les villes dont vous avez besoin."
                : $"{chosen.Count} ville(s) et {chosen.Sum(c => c.Communes)} commune(s) seront ajoutées.";
        }
    }

    /// <summary>Coche ou décoche tout ce qui est affiché.</summary>
    public void TickShown(bool value)
    {
        // Only cities passing the current filter are touched; the list is copied first because
        // each change triggers Refresh while the view is being walked.
        foreach (CommuneChoice city in CitiesView.Cast<CommuneChoice>().ToList())
        {
            city.IsSelected = value;
        }
    }

    private void Refresh()
    {
        OnPropertyChanged(nameof(Summary));
        CommandManager.InvalidateRequerySuggested();
    }

    private async Task ImportAsync()
    {
        // A null set means everything; otherwise city names are compared ignoring case with the
        // current culture.
        HashSet<string>? chosen = ImportAll
            ? null
            : Cities.Where(c => c.IsSelected).Select(c => c.City).ToHashSet(StringComparer.CurrentCultureIgnoreCase);

        // The rows are selected before the busy flag is set; an empty selection cannot reach here
        // because the command is disabled.
        List<MunicipalityImportRow> rows = _catalogue.Where(r => chosen is null || chosen.Contains(r.City)).ToList();

        _isBusy = true;
        CommandManager.InvalidateRequerySuggested();
        try
        {
            ImportMunicipalitiesResultDto result = await _parameters.ImportMunicipalitiesAsync(new ImportMunicipalitiesCommand(rows));
            // Success is reported only through the event; Message is set here only on failure.
            Imported?.Invoke(this, result);
        }
        catch (Exception exception)
        {
            Message = "L'import a échoué : " + exception.GetBaseException().Message;
        }
        finally
        {
            _isBusy = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// Pour chercher sans tenir compte des accents ni des majuscules : « ain » suffit pour
    /// « Aïn Bni Mathar ».
    /// </summary>
    private static string Fold(string text)
    {
        var builder = new StringBuilder();
        // FormD splits "ï" into "i" plus a diaeresis mark; dropping non-spacing marks leaves the
        // bare letter.
        foreach (char c in text.Normalize(NormalizationForm.FormD))
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
            {
                builder.Append(char.ToLowerInvariant(c));
            }
        }

        return builder.ToString();
    }
}

/// <summary>Une ville du catalogue, cochable, avec son nombre de communes.</summary>
public sealed class CommuneChoice : ObservableBase
{
    private bool _isSelected;

    public CommuneChoice(string city, int communes)
    {
        City = city;
        Communes = communes;
    }

    public string City { get; }

    public int Communes { get; }

    /// <summary>« Agadir Melloul (1) » : le nombre de communes, là où l'utilisateur regarde.</summary>
    public string Display => $"{City} ({Communes})";

    public bool IsSelected
    {
        get => _isSelected;
        set => Set(ref _isSelected, value);
    }
}
