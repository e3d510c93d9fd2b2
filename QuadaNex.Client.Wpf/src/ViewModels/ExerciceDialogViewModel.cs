namespace QuadaNex.Client.Wpf.ViewModels;

// QuadaNex
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Domain.Entities;

/// <summary>
/// The dialogue opening a fiscal exercise: its label and its dates, suggested for the year
/// following the last one, ready to be edited.
/// </summary>
public sealed class ExerciceDialogViewModel : ObservableBase
{
    #region Fields

    private string? _label;
    private string? _autoLabel;
    private DateTime? _startDate;
    private DateTime? _endDate;
    private bool _closeCurrent;

    #endregion

    #region Properties

    /// <summary>The exercise currently open, <c>null</c> when none is.</summary>
    public ExerciceDto? Open { get; }

    /// <summary>Whether an exercise is open, in which case it must be closed to open the next.</summary>
    public bool HasOpen => this.Open is not null;

    /// <summary>The notice displayed when an exercise is open.</summary>
    public string OpenText => this.Open is null
        ? string.Empty
        : $"L'exercice « {this.Open.Label} » est ouvert : il sera clôturé (tous ses bulletins doivent être validés).";

    /// <summary>The label of the exercise.</summary>
    public string? Label
    {
        get => this._label;
        // Null is stored as an empty string, so Validate can trim the label without a null check.
        set => this.Set(ref this._label, value ?? string.Empty);
    }

    /// <summary>The first day of the exercise.</summary>
    public DateTime? StartDate
    {
        get => this._startDate;
        set
        {
            if (this.Set(ref this._startDate, value))
            {
                this.RefreshLabel();
            }
        }
    }

    /// <summary>The last day of the exercise.</summary>
    public DateTime? EndDate
    {
        get => this._endDate;
        set
        {
            if (this.Set(ref this._endDate, value))
            {
                this.RefreshLabel();
            }
        }
    }

    /// <summary>Whether the exercise open is to be closed when this one opens.</summary>
    public bool CloseCurrent => this._closeCurrent;

    #endregion

    #region Position

    /// <summary>
    /// Opens the exercise starting on <paramref name="start"/> and lasting one year.
    /// </summary>
    public ExerciceDialogViewModel(ExerciceDto? open, DateTime start)
    {
        this.Open = open;
        // Closing is fixed at construction: exactly when an exercise is open, since only one can
        // be open.
        this._closeCurrent = open is not null;
        this._startDate = start;
        // One year less a day, so 1 January 2025 gives 31 December 2025.
        this._endDate = start.AddYears(1).AddDays(-1);
        // The label is remembered as automatic so that later date changes can rewrite it until it
        // is edited.
        this._label = this._autoLabel = Exercice.DefaultLabel(start, this._endDate.Value);
    }

    #endregion

    #region Methods

    /// <summary>Why the exercise cannot be saved, <c>null</c> when it can.</summary>
    public string? Validate()
    {
        // Checked on the trimmed label, so surrounding spaces do not count toward the 100.
        if (this.Label!.Trim().Length > 100)
        {
            return "Le libellé ne peut pas dépasser 100 caractères.";
        }

        if (this.StartDate is null || this.EndDate is null)
        {
            return "Saisissez la date de début et la date de fin de l'exercice.";
        }

        // Equal dates are refused as well: the exercise must last more than one day.
        if (this.EndDate <= this.StartDate)
        {
            return "La date de fin doit être postérieure à la date de début.";
        }

        // The new exercise must begin strictly after the open one ends, so the two never overlap.
        if (this.Open is not null && this.StartDate <= this.Open.EndDate)
        {
            return $"Le nouvel exercice doit commencer après la fin de « {this.Open.Label} » ({this.Open.EndDate:d}).";
        }

        return null;
    }

    public CreateExerciceCommand ToCommand()
        => new(this.Label!, this.StartDate!.Value, this.EndDate!.Value, this.CloseCurrent);

    #endregion

    #region Helpers

    /// <summary>Rewrites the label after its dates while it was not edited by hand.</summary>
    private void RefreshLabel()
    {
        // Dates that are missing or out of order leave the label alone.
        if (this.StartDate is not { } start || this.EndDate is not { } end || end <= start)
        {
            return;
        }

        // Compared before the automatic label is rewritten: only a label still equal to the old
        // suggestion follows the dates.
        var wasAutomatic = this._label == this._autoLabel;

        this._autoLabel = Exercice.DefaultLabel(start, end);

        if (wasAutomatic)
        {
            this.Label = this._autoLabel;
        }
    }

    #endregion
}
