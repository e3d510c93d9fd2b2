/*
 * Loads the exercices when constructed, picks one, and fetches that exercice's leave balances from
 * the absence service into an observable collection each time the selection changes. A generation
 * counter lets only the most recent fetch update the balances, the message and the busy flag, so
 * quick switching between exercices never mixes results. The commands reload the current exercice
 * or raise an event for the view to export, and Workbook turns the loaded balances into
 * spreadsheet bytes with a totals row.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Smartmill.Sdk.Wpf.Utils;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Spreadsheets;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>Solde de congés payés de chaque salarié dans un exercice, calculé par le serveur.</summary>
public sealed class LeaveBalancesViewModel : ObservableBase
{
    private readonly IExerciceService _exercices;
    private readonly IAbsenceService _absences;
    private ExerciceDto? _exercice;
    private string? _message;
    private bool _isBusy;
    /// <summary>
    /// Incremented at the start of every balance load; a load whose captured value no longer
    /// matches has been superseded and drops its outcome.
    /// </summary>
    private int _loadGeneration;

    public LeaveBalancesViewModel(IExerciceService exercices, IAbsenceService absences)
    {
        _exercices = exercices;
        _absences = absences;

        RefreshCommand = new RelayCommand(
            async _ => await LoadBalancesAsync(),
            _ => !_isBusy && Exercice is not null);
        // Export is enabled only once balances are loaded; the actual export is left to whoever
        // handles ExportRequested.
        ExportCommand = new RelayCommand(_ => ExportRequested?.Invoke(this, System.EventArgs.Empty),
            _ => Balances.Count > 0);

        // Not awaited; LoadAsync turns its own failures into Message.
        LoadAsync();
    }

    public IBusyService Busy { get; } = new BusyService();
    public event System.EventHandler? ExportRequested;

    public string Title => "Soldes de congés payés";
    public ObservableCollection<ExerciceDto> Exercices { get; } = new();
    public ObservableCollection<LeaveBalanceDto> Balances { get; } = new();
    public ICommand RefreshCommand { get; }
    public ICommand ExportCommand { get; }

    public ExerciceDto? Exercice
    {
        get => _exercice;
        // A load starts without being awaited, and only when Set reports a change.
        set { if (Set(ref _exercice, value)) _ = LoadBalancesAsync(); }
    }

    public string? Message
    {
        get => _message;
        private set => Set(ref _message, value);
    }

    /// <summary>
    /// With no exercice selected the label concatenates as empty, giving "Soldes de congés .xlsx".
    /// </summary>
    public string ExportFileName => "Soldes de congés " + Exercice?.Label + ".xlsx";

    /// <summary>
    /// Recomputed for the view only when a load finishes and raises the change for Summary.
    /// </summary>
    public string? Summary => Balances.Count == 0
        ? null
        : $"{Balances.Count} salarié(s) · acquis {Balances.Sum(b => b.Acquired):N2} j · " +
          $"pris {Balances.Sum(b => b.Taken):N2} j · solde {Balances.Sum(b => b.Balance):N2} j";

    public byte[] Workbook() => ExcelExport.Build(
        "Soldes de congés",
        "Soldes de congés payés — " + Exercice?.Label,
        "En jours ouvrés : report des exercices précédents + acquis (mois validés) − pris (congés payés).",
        new[]
        {
            new ExcelColumn("Matricule", ExcelFormat.Text, 12),
            new ExcelColumn("Salarié", ExcelFormat.Text, 28),
            new ExcelColumn("Report", ExcelFormat.Quantity, 11),
            new ExcelColumn("Acquis", ExcelFormat.Quantity, 11),
            new ExcelColumn("Pris", ExcelFormat.Quantity, 11),
            new ExcelColumn("Solde", ExcelFormat.Quantity, 11),
        },
        Balances.Select(b => (IReadOnlyList<object?>)new object?[]
            { b.Number, b.Name, b.CarriedOver, b.Acquired, b.Taken, b.Balance }),
        new object?[] { "Total", null, Balances.Sum(b => b.CarriedOver), Balances.Sum(b => b.Acquired), Balances.Sum(b => b.Taken), Balances.Sum(b => b.Balance) });

    private async Task LoadAsync()
    {
        try
        {
            foreach (var e in (await _exercices.GetExercicesAsync()).OrderByDescending(e => e.StartDate))
                Exercices.Add(e);
            // In descending start-date order this picks the most recent open exercice, else the
            // most recent one; an empty list leaves null and loads nothing.
            Exercice = Exercices.FirstOrDefault(e => e.IsOpen) ?? Exercices.FirstOrDefault();
        }
        catch (System.Exception ex) { Message = "Les exercices n'ont pas pu être chargés : " + ex.GetBaseException().Message; }
    }

    private async Task LoadBalancesAsync()
    {
        var exercice = Exercice;
        if (exercice is null) return;
        // Example: selecting A gives generation 1, then B gives 2; when A's response arrives, 1
        // differs from 2, so it is discarded.
        var generation = ++_loadGeneration;
        using var working = Busy.Begin("Calcul des soldes de congés…");
        _isBusy = true;
        Message = null;
        try
        {
            var balances = await _absences.GetLeaveBalancesAsync(exercice.Id);
            if (generation != _loadGeneration) return;
            Balances.Clear();
            foreach (var b in balances) Balances.Add(b);
        }
        catch (System.Exception ex)
        {
            if (generation != _loadGeneration) return;
            Balances.Clear();
            Message = "Les soldes n'ont pas pu être calculés : " + ex.GetBaseException().Message;
        }
        finally
        {
            // Only the latest load clears the flag, so an older load that ends first does not
            // re-enable refresh while a newer one runs.
            if (generation == _loadGeneration) _isBusy = false;
            OnPropertyChanged(nameof(Summary));
            // CanExecute reads _isBusy and Balances, which raise no notifications, so WPF is told
            // to re-query the commands.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
