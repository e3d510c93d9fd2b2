using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Smartmill.Sdk.Wpf.Utils;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Printing;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Behind the ready-made statements' period choice.
/// A range is always chosen explicitly — shorthands offered, never applied
/// silently.
/// </summary>
public sealed class StatementRangeViewModel : ObservableBase
{
    /// <summary>
    /// Periods are kept in chronological order, so a range is an inclusive slice
    /// between two of them.
    /// </summary>
    private readonly IReadOnlyList<PeriodDto> _periods;
    private readonly PeriodDto _current;
    private PeriodDto _from;
    private PeriodDto _to;
    private StatementLayout _layout;
    private string _preset = "month";
    private bool _applying;

    /// <summary>The preset whose picks the two combos may have changed by hand.</summary>
    private const string Custom = "custom";

    public StatementRangeViewModel(IReadOnlyList<PeriodDto> periods, PeriodDto current, string title)
    {
        // Sorted by StartDate so index arithmetic in Apply and the slice in Selected follow
        // calendar order whatever order the caller passes.
        _periods = periods.OrderBy(p => p.StartDate).ToList();
        // Uses the matching instance from the list so the combos can show it as selected; a
        // current month absent from the list is kept as passed in.
        _current = _periods.FirstOrDefault(p => p.Id == current.Id) ?? current;
        _from = _to = _current;
        Title = title;
        Periods = _periods;
        // OK is disabled while From is after To; CommandManager requery in Edited re-evaluates
        // this.
        ConfirmCommand = new RelayCommand(_ => CloseRequested?.Invoke(this, true), _ => !IsInvalid);
        CancelCommand = new RelayCommand(_ => CloseRequested?.Invoke(this, false));
    }

    /// <summary>The dialog's title.</summary>
    public string Title { get; }

    /// <summary>The exercise's months — what the two combos offer.</summary>
    public IReadOnlyList<PeriodDto> Periods { get; }

    public IReadOnlyList<OptionItem<string>> Presets { get; } = new[]
    {
        new OptionItem<string>("month", "Le mois affiché"),
        new OptionItem<string>("quarter", "Le trimestre du mois affiché"),
        new OptionItem<string>("half", "Le semestre du mois affiché"),
        new OptionItem<string>("sofar", "Depuis le début de l'exercice jusqu'au mois affiché"),
        new OptionItem<string>("all", "Tout (tous les mois de l'exercice)"),
        new OptionItem<string>(Custom, "Choisir les mois…"),
    };

    public IReadOnlyList<OptionItem<StatementLayout>> Layouts { get; } = new[]
    {
        new OptionItem<StatementLayout>(StatementLayout.ByEmployee,
            "Cumulé par salarié (une ligne par salarié)"),
        new OptionItem<StatementLayout>(StatementLayout.ByMonth, "Mois par mois (une ligne par mois)"),
    };

    public ICommand ConfirmCommand { get; }

    public ICommand CancelCommand { get; }

    /// <summary>Raised when the window should close; the bool is OK / Cancel.</summary>
    public event EventHandler<bool>? CloseRequested;

    public string Preset
    {
        get => _preset;
        set
        {
            // Choosing "custom" leaves the picks as they are; reselecting the same preset does
            // nothing because Set reports no change.
            if (!Set(ref _preset, value) || value == Custom)
                return;
            Apply(value);
        }
    }

    public PeriodDto From
    {
        get => _from;
        set
        {
            if (!Set(ref _from, value))
                return;
            Edited();
        }
    }

    public PeriodDto To
    {
        get => _to;
        set
        {
            if (!Set(ref _to, value))
                return;
            Edited();
        }
    }

    public StatementLayout Layout
    {
        get => _layout;
        set => Set(ref _layout, value);
    }

    /// <summary>The layout switch only matters across several months.</summary>
    public bool HasSeveralMonths => Selected.Count > 1;

    /// <summary>From after to: OK stays closed and the summary says so.</summary>
    public bool IsInvalid => _from.StartDate > _to.StartDate;

    /// <summary>What will actually be produced — the months named out, never a bare range.</summary>
    public string Summary =>
        IsInvalid ? "Le mois de début doit précéder le mois de fin."
        : Selected.Count == 0 ? "Aucun mois dans la période choisie."
        : Selected.Count == 1 ? Selected[0].Label
        : $"{Selected.Count} mois : {Selected[0].Label} à {Selected[^1].Label}";

    /// <summary>The months produced, in order — the slice between the two picks.</summary>
    private IReadOnlyList<PeriodDto> Selected =>
        IsInvalid
            ? Array.Empty<PeriodDto>()
            : _periods.Where(p => p.StartDate >= _from.StartDate && p.StartDate <= _to.StartDate).ToList();

    /// <summary>The validated choice — meaningful once OK has been clicked.</summary>
    public StatementRange Result => new(Selected, Layout);

    private void Apply(string preset)
    {
        // An unknown current month falls back to the first month, so presets still yield a valid
        // range.
        var index = _periods.ToList().FindIndex(p => p.Id == _current.Id);
        if (index < 0)
            index = 0;
        (int start, int end) = preset switch
        {
            // A quarter is three exercise months, a semester six; both anchored
            // on the displayed month
            "quarter" => (index / 3 * 3, index / 3 * 3 + 2),
            "half" => (index / 6 * 6, index / 6 * 6 + 5),
            "sofar" => (0, index),
            "all" => (0, _periods.Count - 1),
            _ => (index, index),
        };
        // Suppresses the switch to "custom" while the preset itself sets From and To.
        _applying = true;
        // Clamping keeps a quarter or half that runs past a short exercise inside the list; with
        // eleven months, "half" at index 8 ends at 10. An empty list would still throw here.
        From = _periods[Math.Clamp(start, 0, _periods.Count - 1)];
        To = _periods[Math.Clamp(end, 0, _periods.Count - 1)];
        _applying = false;
        // Called once more after _applying is cleared so the summary and commands refresh even
        // when neither pick changed.
        Edited();
    }

    /// <summary>A pick was changed — refreshes the summary and the commands.</summary>
    private void Edited()
    {
        // Hand edits belong to the "own range" option
        if (!_applying && _preset != Custom)
        {
            // Written to the field, not the property, so the Preset setter and Apply are not
            // re-entered.
            _preset = Custom;
            OnPropertyChanged(nameof(Preset));
        }
        OnPropertyChanged(nameof(Summary));
        OnPropertyChanged(nameof(HasSeveralMonths));
        OnPropertyChanged(nameof(IsInvalid));
        // ConfirmCommand's CanExecute depends on IsInvalid, which WPF does not watch on its own.
        System.Windows.Input.CommandManager.InvalidateRequerySuggested();
    }
}
