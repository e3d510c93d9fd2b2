using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services.Interfaces;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>Une ligne de la liste des points à traiter : l'erreur et sa sévérité.</summary>
/// <param name="Kind">« À corriger » ou « À lire ».</param>
public sealed record DamancomIssue(string Kind, DeclarationErrorDto Error)
{
    /// <summary>Le numéro de l'erreur.</summary>
    public string? Number => Error.Number;
    public string Name => Error.Name;
    public string Message => Error.Message;
}

/// <summary>
/// Écran DAMANCOM (CNSS) : on charge le fichier préétabli fourni par la CNSS, on liste les points
/// à corriger ou à lire et on produit le BDS — le fichier des salariés et cotisations du mois à
/// déposer.
/// </summary>
public sealed class DamancomViewModel : ObservableBase
{
    private readonly IDeclarationService _declarations;
    private DamancomBdsDto? _bds;
    private bool _isBusy;

    public DamancomViewModel(IDeclarationService declarations)
    {
        _declarations = declarations;
        OpenCommand = new RelayCommand(_ => OpenRequested?.Invoke(this, EventArgs.Empty),
            _ => !_isBusy);
        // Save is enabled only when generated content exists and no load is running.
        SaveCommand = new RelayCommand(_ => SaveRequested?.Invoke(this, EventArgs.Empty),
            _ => _bds?.Content != null && !_isBusy);
    }

    /// <summary>Demande d'ouvrir le fichier préétabli (la vue choisit le fichier).</summary>
    public event EventHandler? OpenRequested;

    /// <summary>Demande d'enregistrer le BDS généré (la vue choisit le fichier cible).</summary>
    public event EventHandler? SaveRequested;

    public IBusyService Busy { get; } = new BusyService();

    public string Title => "Déclaration mensuelle CNSS (DAMANCOM)";
    public ICommand OpenCommand { get; }
    public ICommand SaveCommand { get; }

    private string? _message;
    public string? Message { get => _message; private set => Set(ref _message, value); }

    private string? _sourceName;
    public string? SourceName { get => _sourceName; private set => Set(ref _sourceName, value); }

    /// <summary>Nom du fichier BDS à produire.</summary>
    public string FileName => _bds?.FileName ?? "BDS.txt";

    /// <summary>Le contenu du BDS.</summary>
    public string? Content => _bds?.Content;

    public ObservableCollection<DamancomIssue> Issues { get; } = [];
    public bool HasIssues => Issues.Count > 0;

    /// <summary>Récapitulatif du préétabli chargé : période, effectif, entrants, masses salariales.</summary>
    public string? Summary
    {
        get
        {
            var bds = _bds;
            // Period is read as year first, four characters, then month, so it is shown as
            // month/year.
            return bds is null ? null
                : $"Période {bds.Period[4..]}/{bds.Period[..4]} · "
                  + $"{bds.Present} salarié(s) du préétabli · {bds.Entrants} entrant(s) · "
                  + $"salaires réels {bds.RealSalary:N2} DH, plafonnés {bds.CeilingedSalary:N2} DH";
        }
    }

    public async Task LoadAsync(string path)
    {
        using var working = Busy.Begin("Préparation du BDS DAMANCOM…");
        // While _isBusy is set, both commands are disabled. InvalidateRequerySuggested makes WPF
        // check CanExecute again at once instead of waiting for the next input.
        _isBusy = true;
        Message = null;
        CommandManager.InvalidateRequerySuggested();
        try
        {
            SourceName = Path.GetFileName(path);
            // The whole file is read before the service call, so a read failure and a preparation
            // failure both end in the catch below.
            _bds = await _declarations.GetDamancomBdsAsync(await File.ReadAllLinesAsync(path));
            Issues.Clear();
            foreach (var error in _bds.Errors) Issues.Add(new("À corriger", error));
            foreach (var warning in _bds.Warnings) Issues.Add(new("À lire", warning));
            // Only errors block the BDS. With warnings alone, the file is still reported as ready
            // to save.
            Message = _bds.Errors.Count == 0
                ? "Tout est renseigné : le BDS peut être enregistré."
                : $"{_bds.Errors.Count} point(s) à corriger avant de pouvoir écrire le BDS.";
        }
        catch (Exception ex)
        {
            // Clearing _bds after a failure disables Save and empties Summary, so a BDS from an
            // earlier file cannot be saved by mistake.
            _bds = null;
            Issues.Clear();
            Message = "Le BDS n'a pas pu être préparé : " + ex.GetBaseException().Message;
        }
        finally
        {
            _isBusy = false;
            // These notifications are raised in finally, so the screen refreshes after both
            // success and failure.
            OnPropertyChanged(nameof(Summary));
            OnPropertyChanged(nameof(HasIssues));
            OnPropertyChanged(nameof(FileName));
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
