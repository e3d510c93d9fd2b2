/*
 * Edits the savings-plan and stock-option grants of one exercise. The constructor loads the
 * employees, then the exercises, and selects the open exercise or else the first one. Selecting an
 * exercise reloads its grants into the Plans and Options rows and records which exercise those
 * rows belong to. Saving is allowed only while that recorded exercise is the selected one. Saving
 * converts every row, refuses the whole save if any row fails, and otherwise sends all grants in
 * one command and reloads them.
 */
namespace QuadaNex.Client.Wpf.ViewModels;

// System
using System.Collections.ObjectModel;
using System.Windows.Input;

// QuadaNex
using QuadaNex.Domain.ValueObjects;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Notifications;

// Mitenia SDK
using Smartmill.Sdk.Wpf.Utils;

/// <summary>
/// The savings-plan and stock-option grants of one exercise, entered here because no
/// payslip carries them yet they are written in its annual summary.
/// </summary>
public sealed class ExerciceBeneficiariesViewModel : ObservableBase
{
    #region Fields

    private readonly IExerciceService _exercices;
    private readonly IEmployeeService _employees;
    private readonly IDeclarationService _declarations;
    private readonly INotificationService _notifications;

    /// <summary>
    /// The selected exercise. It can differ from _rowsExercice while its grants are still loading.
    /// </summary>
    private ExerciceDto? _exercice;

    // The exercise whose grants the rows currently hold.
    private ExerciceDto? _rowsExercice;

    #endregion

    #region Properties

    /// <summary>The exercises whose grants can be entered.</summary>
    public ObservableCollection<ExerciceDto> Exercices { get; } = [];

    /// <summary>The employees a grant is attributed to.</summary>
    public ObservableCollection<EmployeeSummaryDto> Employees { get; } = [];

    /// <summary>The savings-plan grants of the exercise.</summary>
    public ObservableCollection<SavingsPlanRow> Plans { get; } = [];

    /// <summary>The stock-option grants of the exercise.</summary>
    public ObservableCollection<StockOptionRow> Options { get; } = [];

    /// <summary>
    /// Also used as the title of every notification shown here.
    /// </summary>
    public string Title => "Plans d'épargne et stock-options (état 9421)";

    public string Hint => "Les plans d'épargne (retraite, éducation, logement) et les actions ou options attribuées aux salariés ne viennent d'aucun bulletin : saisissez-les ici pour l'exercice, ils sont écrits dans la déclaration annuelle.";

    public ICommand SaveCommand { get; }

    public ICommand AddPlanCommand { get; }

    public ICommand AddOptionCommand { get; }

    /// <summary>
    /// Enabled only for a row of the matching type, which the cast relies on.
    /// </summary>
    public ICommand RemovePlanCommand
        => new RelayCommand(row => this.Plans.Remove((SavingsPlanRow)row!), row => row is SavingsPlanRow);

    public ICommand RemoveOptionCommand
        => new RelayCommand(row => this.Options.Remove((StockOptionRow)row!), row => row is StockOptionRow);

    /// <summary>Reloads the grants of the exercise chosen.</summary>
    public ExerciceDto? Exercice
    {
        get => this._exercice;
        set
        {
            if (!this.Set(ref this._exercice, value))
            {
                return;
            }

            // Save is now disabled because the rows still belong to the previous exercise, so the
            // commands must re-evaluate whether they can run.
            CommandManager.InvalidateRequerySuggested();

            // Not awaited: LoadRowsAsync reports its own failures, and a stale result is discarded
            // by its own check.
            this.LoadRowsAsync();
        }
    }

    #endregion

    #region Position

    public ExerciceBeneficiariesViewModel(
        IExerciceService exercices,
        IEmployeeService employees,
        IDeclarationService declarations,
        INotificationService notifications)
    {
        this._exercices = exercices;
        this._employees = employees;
        this._declarations = declarations;
        this._notifications = notifications;

        // Requiring the rows to have been loaded for the selected exercise keeps the grants of one
        // exercise from being saved under another's id.
        this.SaveCommand = new RelayCommand(async _ => await this.SaveAsync(), _ => this.Exercice is not null && ReferenceEquals(this._rowsExercice, this.Exercice));

        // New rows default to the first day of the exercise.
        this.AddPlanCommand = new RelayCommand(_ => this.Plans.Add(new SavingsPlanRow { OpeningDate = this.Exercice?.StartDate }), _ => this.Exercice is not null);

        this.AddOptionCommand = new RelayCommand(_ => this.Options.Add(new StockOptionRow { GrantDate = this.Exercice?.StartDate }), _ => this.Exercice is not null);

        // Not awaited, so the lists fill after the constructor returns, and LoadAsync reports its
        // own errors.
        this.LoadAsync();
    }

    #endregion

    #region Helpers

    /// <summary>Loads the exercises and the employees, then the rows of the current exercise.</summary>
    private async Task LoadAsync()
    {
        try
        {
            foreach (var employee in await this._employees.GetEmployeesAsync(null, false))
            {
                this.Employees.Add(employee);
            }

            foreach (var exercice in await this._exercices.GetExercicesAsync())
            {
                this.Exercices.Add(exercice);
            }

            // Falls back to the first exercise when none is open. With no exercises this sets null
            // over null, so Set reports no change and nothing is loaded.
            this.Exercice = this.Exercices.FirstOrDefault(e => e.IsOpen) ?? this.Exercices.FirstOrDefault();
        }
        catch (Exception error)
        {
            this._notifications.Error($"Les données n'ont pas pu être chargées : {error.GetBaseException().Message}", this.Title);
        }
    }

    /// <summary>Reads the grants of the current exercise.</summary>
    private async Task LoadRowsAsync()
    {
        // Captured before the await so the result can be matched against the exercise selected
        // when it arrives.
        var exercice = this.Exercice;

        if (exercice is null)
        {
            return;
        }

        try
        {
            var value = await this._declarations.GetExerciceBeneficiariesAsync(exercice.Id);

            // Another exercise was chosen meanwhile; its own load fills the rows.
            if (!ReferenceEquals(exercice, this.Exercice))
            {
                return;
            }

            this.Plans.Clear();

            foreach (var plan in value.Plans)
            {
                this.Plans.Add(new SavingsPlanRow(plan));
            }

            this.Options.Clear();

            foreach (var option in value.StockOptions)
            {
                this.Options.Add(new StockOptionRow(option));
            }

            // Recording this only after both lists are refilled is what enables Save for this
            // exercise.
            this._rowsExercice = exercice;
            CommandManager.InvalidateRequerySuggested();
        }
        catch (Exception error)
        {
            this._notifications.Error($"Les plans d'épargne et stock-options n'ont pas pu être chargés : {error.GetBaseException().Message}", this.Title);
        }
    }

    private async Task SaveAsync()
    {
        var exercice = this.Exercice;

        // The same guard as the Save command's condition, checked again in case the selection
        // changed before the command ran.
        if (exercice is null || !ReferenceEquals(exercice, this._rowsExercice))
        {
            return;
        }

        PendingEdits.Commit();

        var plans = new List<SavingsPlan>();
        var options = new List<StockOptionGrant>();
        var errors = new List<string>();
        // 1-based position reported in the messages and reset at 408, so each list is numbered
        // from 1.
        var row = 0;

        foreach (var line in this.Plans)
        {
            row++;
            var (plan, error) = line.ToPlan();

            if (plan is null)
            {
                errors.Add($"Plan d'épargne {row} : {error}");
            }
            else
            {
                plans.Add(plan);
            }
        }

        row = 0;

        foreach (var line in this.Options)
        {
            row++;
            var (grant, error) = line.ToGrant();

            if (grant is null)
            {
                errors.Add($"Stock-option {row} : {error}");
            }
            else
            {
                options.Add(grant);
            }
        }

        if (errors.Count > 0)
        {
            // No partial save: any invalid row blocks all of them. Only the first four messages
            // are listed, so with six invalid rows only rows one to four are named.
            this._notifications.Warning("Rien n'a été enregistré :\n" + string.Join('\n', errors.Take(4)), this.Title, TimeSpan.FromSeconds(12));

            return;
        }

        try
        {
            await this._declarations.SaveExerciceBeneficiariesAsync(new SaveExerciceBeneficiariesCommand(exercice.Id, plans, options));

            // Reloads the rows as stored. If another exercise was selected meanwhile, the reload
            // returns early and leaves that exercise's rows alone.
            await this.LoadRowsAsync();

            // The counts are those of the lists just sent, not of the reloaded rows.
            this._notifications.Success($"{plans.Count} plan(s) d'épargne et {options.Count} stock-option(s) enregistré(s).", this.Title);
        }
        catch (Exception error)
        {
            // Only failures of the save itself reach here, because the reload catches and reports
            // its own.
            this._notifications.Error(error.GetBaseException().Message, this.Title);
        }
    }

    #endregion
}
