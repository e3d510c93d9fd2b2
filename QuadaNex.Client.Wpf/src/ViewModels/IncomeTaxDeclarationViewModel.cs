/*
 * Prepares the annual income tax declaration for a chosen exercice. On construction it loads the
 * exercices without awaiting and selects the open one, or else the newest. GenerateAsync asks the
 * declaration service for the result, copies its errors into Errors and sets Message. The result
 * also supplies Summary, Xml and XmlFileName. Saving only raises SaveRequested so a listener can
 * write Xml. Selecting another exercice discards the previous result.
 */
using System.Collections.ObjectModel;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services.Interfaces;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Déclaration annuelle de l'IR (état 9421) d'un exercice. La génération valide les coordonnées (RIB, CIN,
/// matricule) : les anomalies sont listées, et le fichier n'est proposé à l'enregistrement que complet.
/// </summary>
public sealed class IncomeTaxDeclarationViewModel : ObservableBase
{
    private readonly IExerciceService _exercices;
    private readonly IDeclarationService _declarations;
    private ExerciceDto? _exercice;
    private IncomeTaxDeclarationDto? _declaration;
    private string? _message;
    private bool _isBusy;

    public event EventHandler? SaveRequested;

    public IBusyService Busy { get; } = new BusyService();
    public ObservableCollection<ExerciceDto> Exercices { get; } = [];
    public ObservableCollection<DeclarationErrorDto> Errors { get; } = [];

    public IncomeTaxDeclarationViewModel(IExerciceService exercices, IDeclarationService declarations)
    {
        _exercices = exercices;
        _declarations = declarations;
        // Generate is enabled only when idle with an exercice selected. Save is enabled once a
        // generated declaration carries Xml.
        GenerateCommand = new RelayCommand(async _ => await GenerateAsync(), _ => !_isBusy && Exercice is not null);
        SaveCommand = new RelayCommand(_ => SaveRequested?.Invoke(this, EventArgs.Empty),
            _ => _declaration?.Xml is not null && !_isBusy);
        // Not awaited; LoadAsync catches its own failures and puts them into Message.
        _ = LoadAsync();
    }

    public string Title => "Déclaration annuelle de l'IR (état 9421)";

    public System.Windows.Input.ICommand GenerateCommand { get; }
    public System.Windows.Input.ICommand SaveCommand { get; }

    public ExerciceDto? Exercice
    {
        get => _exercice;
        set
        {
            // A new selection clears the old declaration, its errors and the message, which also
            // disables Save. InvalidateRequerySuggested makes WPF ask the commands again, since
            // _isBusy and _declaration raise no change of their own.
            if (!Set(ref _exercice, value)) return;
            _declaration = null;
            Errors.Clear();
            Message = null;
            OnPropertyChanged(nameof(Summary));
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
    }

    public string? Message { get => _message; private set => Set(ref _message, value); }

    public string XmlFileName => _declaration?.FileName ?? "declaration_9421.xml";
    public string? Xml => _declaration?.Xml;
    public bool HasErrors => Errors.Count > 0;
    public string? Summary => _declaration is { } d
        ? $"{d.Permanent} permanent(s) · {d.Interns} stagiaire(s) · {d.Occasional} occasionnel(s) · {d.Exempt} exonéré(s) — rémunérations {d.GrossTotal:N2} DH, IR prélevé {d.IncomeTaxTotal:N2} DH"
        : null;

    private async Task LoadAsync()
    {
        try
        {
            // Exercices are sorted newest first by StartDate. The first open one is selected, or
            // else the newest.
            foreach (var exercice in (await _exercices.GetExercicesAsync()).OrderByDescending(e => e.StartDate)) Exercices.Add(exercice);
            Exercice = Exercices.FirstOrDefault(e => e.IsOpen) ?? Exercices.FirstOrDefault();
        }
        catch (Exception ex)
        {
            Message = "Les exercices n'ont pas pu être chargés : " + ex.GetBaseException().Message;
        }
    }

    private async Task GenerateAsync()
    {
        if (Exercice is not { } exercice) return;
        // The busy scope ends when the method returns. Meanwhile _isBusy blocks both commands.
        using var working = Busy.Begin("Préparation de la déclaration 9421…");
        _isBusy = true;
        Message = null;
        System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        try
        {
            _declaration = await _declarations.GetIncomeTaxDeclarationAsync(exercice.Id);
            Errors.Clear();
            foreach (var e in _declaration.Errors) Errors.Add(e);
            Message = _declaration.Errors.Count == 0
                ? "Tout est renseigné : le fichier peut être enregistré."
                : $"{_declaration.Errors.Count} point(s) à corriger avant de pouvoir écrire le fichier.";
        }
        catch (Exception ex)
        {
            // A failure drops any earlier declaration so Save cannot offer stale Xml.
            _declaration = null;
            Message = "La déclaration n'a pas pu être préparée : " + ex.GetBaseException().Message;
        }
        finally
        {
            _isBusy = false;
            // Summary, HasErrors and XmlFileName are derived from _declaration and Errors and
            // raise nothing themselves, so they are notified here after every attempt.
            OnPropertyChanged(nameof(Summary));
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(XmlFileName));
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
    }
}
