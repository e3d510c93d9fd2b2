/*
 * Prepares a quarterly declaration file for a chosen year and quarter, and lists what must be
 * fixed before it can be written. GenerateCommand calls the declaration service, keeps the result
 * in _declaration, fills Issues with errors first and warnings after, and sets Message.
 * SaveCommand only raises SaveRequested, leaving the dialog and the writing to the view, which
 * reads FileName and Content. The _isBusy flag disables both commands while a generation runs.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Déclaration trimestrielle CIMR : le fichier est préparé, ses points à corriger sont listés,
/// puis son enregistrement est demandé à la vue.
/// </summary>
public sealed class CimrViewModel : ObservableBase
{
    private readonly IDeclarationService _declarations;
    /// <summary>
    /// This field is null until a generation succeeds and is reset to null on failure. Summary,
    /// FileName, Content and SaveCommand's CanExecute all read it.
    /// </summary>
    private CimrDeclarationDto? _declaration;
    private int _year;
    private int _quarter;
    private string? _message;
    private bool _isBusy;

    public IBusyService Busy { get; } = new BusyService();

    /// <summary>Un TXT par trimestre est la forme exigée ; on choisit celui que l'on déclare.</summary>
    public IReadOnlyList<OptionItem<int>> Quarters { get; } =
    [
        new(1, "1er trimestre (janvier à mars)"),
        new(2, "2e trimestre (avril à juin)"),
        new(3, "3e trimestre (juillet à septembre)"),
        new(4, "4e trimestre (octobre à décembre)"),
    ];

    public ObservableCollection<DamancomIssue> Issues { get; } = [];

    public CimrViewModel(IDeclarationService declarations)
    {
        _declarations = declarations;

        // Un fichier se dépose en général pour le trimestre qui vient de s'achever.
        DateTime today = DateTime.Today;
        // Maps the month to its quarter, e.g. May gives (5 - 1) / 3 + 1 = 2. The default is the
        // quarter before that one, so in February (quarter 1) it becomes quarter 4 of the previous
        // year.
        int quarter = (today.Month - 1) / 3 + 1;
        (_year, _quarter) = quarter == 1 ? (today.Year - 1, 4) : (today.Year, quarter - 1);

        GenerateCommand = new RelayCommand(
            async _ => await GenerateAsync(),
            _ => !_isBusy);
        // Save is enabled only when a declaration with content exists and no generation is
        // running.
        SaveCommand = new RelayCommand(
            _ => SaveRequested?.Invoke(this, EventArgs.Empty),
            _ => _declaration?.Content is not null && !_isBusy);
    }

    /// <summary>L'enregistrement du fichier est une boîte du client (WPF) : on le lui demande.</summary>
    public event EventHandler? SaveRequested;

    public string Title => "Déclaration trimestrielle CIMR";

    public ICommand GenerateCommand { get; }

    public ICommand SaveCommand { get; }

    public int Year
    {
        get => _year;
        set => Set(ref _year, value);
    }

    public int Quarter
    {
        get => _quarter;
        set => Set(ref _quarter, value);
    }

    public string? Message
    {
        get => _message;
        private set => Set(ref _message, value);
    }

    public string FileName => _declaration?.FileName ?? "CIMR.TXT";

    public string? Content => _declaration?.Content;

    public bool HasIssues => Issues.Count > 0;

    public string? Summary => _declaration is { } declaration
        ? $"{declaration.Employees} salarié(s) · {declaration.Lines} ligne(s) de 190 caractères · salaires du trimestre {declaration.TotalSalary:N2} DH"
        : null;

    private async Task GenerateAsync()
    {
        using IDisposable working = Busy.Begin("Préparation du fichier CIMR…");
        // _isBusy is a plain field, so the commands see the change only after
        // InvalidateRequerySuggested.
        _isBusy = true;
        Message = null;
        CommandManager.InvalidateRequerySuggested();

        try
        {
            _declaration = await _declarations.GetCimrDeclarationAsync(Year, Quarter);
            Issues.Clear();
            foreach (DeclarationErrorDto error in _declaration.Errors)
            {
                Issues.Add(new DamancomIssue("À corriger", error));
            }

            foreach (DeclarationErrorDto warning in _declaration.Warnings)
            {
                Issues.Add(new DamancomIssue("À lire", warning));
            }

            // Only the error count decides the message, and warnings never block it. For example,
            // 3 errors and 5 warnings give the three-points-to-fix text.
            Message = _declaration.Errors.Count == 0
                ? "Tout est renseigné : le fichier peut être enregistré."
                : $"{_declaration.Errors.Count} point(s) à corriger avant de pouvoir écrire le fichier.";
        }
        catch (Exception exception)
        {
            // Clearing the declaration on failure also disables SaveCommand, so an earlier file
            // cannot be saved after a failed run.
            _declaration = null;
            Issues.Clear();
            Message = "Le fichier n'a pas pu être préparé : " + exception.GetBaseException().Message;
        }
        finally
        {
            _isBusy = false;
            // These computed properties depend on _declaration and Issues, which raise no event
            // for them. They are announced here after both success and failure.
            OnPropertyChanged(nameof(Summary));
            OnPropertyChanged(nameof(HasIssues));
            OnPropertyChanged(nameof(FileName));
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
