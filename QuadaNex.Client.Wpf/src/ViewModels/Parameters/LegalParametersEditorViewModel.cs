/*
 * Edits one set of legal payroll parameters in a WPF dialog and saves it through the injected save
 * function. The constructor copies the source set into editable fields and three row collections,
 * and for a new set it moves the code, label and start date on to the following year. SaveAsync
 * rebuilds the content from those fields, may first shorten the previous set, then saves the new
 * or changed set and raises Saved. If that save fails after a cut, it restores the previous end
 * date, and any failure ends up in Error.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Domain.Payroll;
using Smartmill.Sdk.Wpf.Utils;

namespace QuadaNex.Client.Wpf.ViewModels.Parameters;

/// <summary>
/// Édition d'un jeu de paramètres légaux. Pour un NOUVEAU jeu, le jeu précédent, s'il est sans fin
/// ou chevauche la date de début du nouveau, s'arrête la veille du nouveau pour ne pas recouvrir ses périodes.
/// </summary>
public sealed class LegalParametersEditorViewModel : ObservableBase
{
    /// <summary>
    /// The set being edited, or for a new set the set copied from; its Content is the base that
    /// SaveAsync copies with a `with` expression, so content parts the editor does not show keep
    /// their source values.
    /// </summary>
    private readonly LegalParametersDto _source;
    /// <summary>
    /// Null when editing, so SaveAsync never cuts or restores another set in that case.
    /// </summary>
    private readonly LegalParametersDto? _previous;
    /// <summary>
    /// Called once for a plain save, twice when the previous set is cut, and three times when the
    /// main save fails after a cut.
    /// </summary>
    private readonly Func<SaveLegalParametersCommand, Task<LegalParametersDto>> _save;
    /// <summary>
    /// Read by SaveCommand's can-execute check; it is a plain field, so the command state only
    /// refreshes through CommandManager.InvalidateRequerySuggested.
    /// </summary>
    private bool _isBusy;

    public LegalParametersEditorViewModel(LegalParametersDto source, bool isNew, Func<SaveLegalParametersCommand, Task<LegalParametersDto>> save)
    {
        _source = source;
        _save = save;
        IsNew = isNew;
        // Dernier jeu pour un « nouveau » : le candidat à l'arrêt la veille du début du nouveau.
        _previous = isNew ? source : null;

        // The year comes from the source end date, or from its start date when there is no end.
        // Example: a new set copied from one valid 2024-01-01 to 2024-12-31 gives 2025, code
        // MA-2025 and a start of 2025-01-01.
        var year = (source.ValidTo ?? source.ValidFrom).Year + (isNew ? 1 : 0);
        _code = isNew ? $"MA-{year}" : source.Code;
        _label = isNew ? $"Barème {year}" : source.Label;
        _validFrom = isNew ? new DateTime(year, 1, 1) : source.ValidFrom;
        _validTo = isNew ? null : source.ValidTo;
        _sourceText = isNew ? string.Empty : source.Source ?? string.Empty;

        var content = source.Content;
        // Brackets with no upper bound sort as decimal.MaxValue, so the open top bracket is listed
        // last; SaveAsync sorts the same way again.
        foreach (var b in content.IncomeTaxScale.OrderBy(b => b.UpTo ?? decimal.MaxValue))
            Scale.Add(new BracketRow { UpTo = b.UpTo, Rate = b.Rate, Deduction = b.Deduction });
        _familyAmount = content.FamilyDeduction.AnnualPerDependant;
        _familyMax = content.FamilyDeduction.MaxDependants;
        foreach (var e in content.ProfessionalExpenses)
            Expenses.Add(new ExpenseRow { Regime = e.Regime, UpToAnnualGross = e.UpToAnnualGross, Rate = e.Rate, AnnualCap = e.AnnualCap });
        foreach (var s in content.Seniority.OrderBy(b => b.OverYears))
            Seniority.Add(new SeniorityRow { OverYears = s.OverYears, Rate = s.Rate });

        var fpu = content.Social;
        MonthlyCeiling = fpu.MonthlyCeiling;
        ShortTermEmployee = fpu.ShortTermEmployee;
        LongTermEmployee = fpu.LongTermEmployee;
        JobLossEmployee = fpu.JobLossEmployee;
        ShortTermEmployer = fpu.ShortTermEmployer;
        LongTermEmployer = fpu.LongTermEmployer;
        JobLossEmployer = fpu.JobLossEmployer;
        FamilyAllowances = fpu.FamilyAllowances;
        Training = fpu.Training;
        AmoEmployee = fpu.AmoEmployee;
        AmoEmployer = fpu.AmoEmployer;
        AmoSolidarity = fpu.AmoSolidarity;

        // With no SMIG rule the hourly rate shows as zero, which SaveAsync reads as no rule; the
        // monthly hours default to 191.
        SmigHourlyRate = content.Smig?.HourlyRate ?? decimal.Zero;
        SmigMonthlyHours = content.Smig?.MonthlyHours ?? 191m;

        // HasCss is only set when the source has a CSS rule; otherwise the threshold and rate stay
        // at zero.
        if (content.Css is { } css)
        {
            _hasCss = true;
            _cssThreshold = css.MonthlyNetThreshold;
            _cssRate = css.Rate;
        }

        // Disabled while a save is running, so a second click cannot start an overlapping save.
        SaveCommand = new RelayCommand(async _ => await SaveAsync(), _ => !_isBusy);
        AddBracketCommand = new RelayCommand(_ => Scale.Add(new BracketRow()));
        // The row to remove comes as the command parameter; the can-execute check only allows a
        // BracketRow, so the cast holds.
        RemoveBracketCommand = new RelayCommand(row => Scale.Remove((BracketRow)row!), row => row is BracketRow);
        AddExpenseCommand = new RelayCommand(_ => Expenses.Add(new ExpenseRow()));
        RemoveExpenseCommand = new RelayCommand(row => Expenses.Remove((ExpenseRow)row!), row => row is ExpenseRow);
        AddSeniorityCommand = new RelayCommand(_ => Seniority.Add(new SeniorityRow()));
        RemoveSeniorityCommand = new RelayCommand(row => Seniority.Remove((SeniorityRow)row!), row => row is SeniorityRow);
    }

    /// <summary>Ferme le dialogue après un enregistrement réussi.</summary>
    public event EventHandler<LegalParametersDto>? Saved;

    public bool IsNew { get; }
    /// <summary>Le code ne se modifie pas sur une version immuable.</summary>
    public bool CodeLocked => !IsNew;

    /// <summary>
    /// Uses the stored source code, not the editable Code, so the title does not change while
    /// typing.
    /// </summary>
    public string Title => IsNew ? "Nouveau jeu de paramètres légaux" : "Modifier " + _source.Code;

    public string Hint => IsNew
        ? "Part d'une copie du jeu précédent. Le jeu précédent, s'il est sans fin ou chevauche la nouvelle date, est arrêté la veille."
        : "Les bulletins déjà calculés gardent les chiffres au moment de leur calcul ; un nouveau calcul utilisera ces chiffres. Après modification, le jeu repasse « à valider ».";

    #region Champs

    private string _code;
    /// <summary>
    /// Null from the binding is stored as an empty string, so Code never holds null.
    /// </summary>
    public string Code { get => _code; set => Set(ref _code, value ?? string.Empty); }

    private string _label;
    public string Label { get => _label; set => Set(ref _label, value ?? string.Empty); }

    private DateTime? _validFrom;
    public DateTime? ValidFrom { get => _validFrom; set => Set(ref _validFrom, value); }

    private DateTime? _validTo;
    public DateTime? ValidTo { get => _validTo; set => Set(ref _validTo, value); }

    private string _sourceText;
    public string SourceText { get => _sourceText; set => Set(ref _sourceText, value ?? string.Empty); }

    private decimal _familyAmount;
    public decimal FamilyAmount { get => _familyAmount; set => Set(ref _familyAmount, value); }

    private int _familyMax;
    public int FamilyMax { get => _familyMax; set => Set(ref _familyMax, value); }

    private bool _hasCss;
    public bool HasCss { get => _hasCss; set => Set(ref _hasCss, value); }

    private decimal _cssThreshold;
    public decimal CssThreshold { get => _cssThreshold; set => Set(ref _cssThreshold, value); }

    private decimal _cssRate;
    public decimal CssRate { get => _cssRate; set => Set(ref _cssRate, value); }

    public decimal MonthlyCeiling { get; set; }
    public decimal ShortTermEmployee { get; set; }
    public decimal LongTermEmployee { get; set; }
    public decimal JobLossEmployee { get; set; }
    public decimal ShortTermEmployer { get; set; }
    public decimal LongTermEmployer { get; set; }
    public decimal JobLossEmployer { get; set; }
    public decimal FamilyAllowances { get; set; }
    public decimal Training { get; set; }
    public decimal AmoEmployee { get; set; }
    public decimal AmoEmployer { get; set; }
    public decimal AmoSolidarity { get; set; }

    public decimal SmigHourlyRate { get; set; }
    public decimal SmigMonthlyHours { get; set; }

    public ObservableCollection<BracketRow> Scale { get; } = [];
    public ObservableCollection<ExpenseRow> Expenses { get; } = [];
    public ObservableCollection<SeniorityRow> Seniority { get; } = [];

    private string? _error;
    public string? Error { get => _error; private set => Set(ref _error, value); }

    #endregion

    public ICommand SaveCommand { get; }
    public ICommand AddBracketCommand { get; }
    public ICommand RemoveBracketCommand { get; }
    public ICommand AddExpenseCommand { get; }
    public ICommand RemoveExpenseCommand { get; }
    public ICommand AddSeniorityCommand { get; }
    public ICommand RemoveSeniorityCommand { get; }

    /// <summary>
    /// Validates, builds the content, optionally cuts the previous set, saves, then raises Saved.
    /// Any exception, including a rethrown one, is shown through Error rather than thrown to the
    /// caller.
    /// </summary>
    private async Task SaveAsync()
    {
        // Called before the start date is checked or any field or row is read.
        PendingEdits.Commit();
        // Stops before the busy flag is set, so a missing start date leaves the commands enabled.
        if (ValidFrom is not { } from) { Error = "La date de début est obligatoire."; return; }
        _isBusy = true; Error = null;
        CommandManager.InvalidateRequerySuggested();
        // The content sorts brackets and seniority rows, sets blank regimes to DEFAULT and
        // uppercases the others, drops CSS when HasCss is off, and drops SMIG when the hourly rate
        // is zero or negative.
        try
        {
            // Copie du contenu d'origine, remplie depuis les écrans : tranches, frais pros, ancienneté, SMIG, CSS.
            var content = _source.Content with
            {
                IncomeTaxScale = [.. Scale
                    .OrderBy(b => b.UpTo ?? decimal.MaxValue)
                    .Select(b => new IncomeTaxBracket(b.UpTo, b.Rate, b.Deduction))],
                FamilyDeduction = new FamilyDeductionRule(FamilyAmount, FamilyMax),
                ProfessionalExpenses = [.. Expenses
                    .Select(r => new ProfessionalExpenseRule(
                        string.IsNullOrWhiteSpace(r.Regime) ? "DEFAULT" : r.Regime.Trim().ToUpperInvariant(),
                        r.UpToAnnualGross, r.Rate, r.AnnualCap))],
                Social = new SocialRates(
                    MonthlyCeiling, ShortTermEmployee, LongTermEmployee, JobLossEmployee,
                    ShortTermEmployer, LongTermEmployer, JobLossEmployer, FamilyAllowances, Training,
                    AmoEmployee, AmoEmployer, AmoSolidarity),
                Css = HasCss ? new CssRule(CssThreshold, CssRate) : null,
                Smig = SmigHourlyRate > decimal.Zero ? new SmigRule(SmigHourlyRate, SmigMonthlyHours) : null,
                Seniority = [.. Seniority
                    .OrderBy(b => b.OverYears)
                    .Select(b => new SeniorityBracket(b.OverYears, b.Rate))],
            };

            // Nouveau jeu : le jeu précédent s'arrête la veille s'il est sans fin ou s'il chevauche.
            var cutPrevious = false;
            // A cut needs the previous set to start strictly before the new start and to end on or
            // after it, with no end counted as endless. Example: previous from 2024-03-01 with no
            // end and new start 2024-07-15 is cut. If the previous set ended 2024-06-30, or
            // started on 2024-07-15, nothing is cut.
            if (_previous is { } previous
                && previous.ValidFrom < from.Date
                && (previous.ValidTo ?? DateTime.MaxValue) >= from.Date)
            {
                // Runs before the new set is saved, so the two sets never cover the same day. If
                // the second save fails, the previous set gets its original end back. Example: new
                // start 2025-01-01 gives the previous set an end of 2024-12-31.
                await _save(new SaveLegalParametersCommand(previous.Id, previous.Code, previous.Label,
                    previous.ValidFrom, from.Date.AddDays(-1), previous.Source, null));
                // Records that the previous set was changed, so only then does a failed main save
                // trigger the restore below.
                cutPrevious = true;
            }

            LegalParametersDto dto;
            try
            {
                // A null id is passed for a new set, and a blank source text is sent as null.
                // ValidTo is passed as entered.
                dto = await _save(new SaveLegalParametersCommand(IsNew ? null : _source.Id,
                    Code, Label, from, ValidTo, string.IsNullOrWhiteSpace(SourceText) ? null : SourceText, content));
            }
            catch when (cutPrevious)
            {
                // Sends the previous set's original ValidTo back with null content, the same shape
                // as the cut.
                await _save(new SaveLegalParametersCommand(_previous!.Id, _previous.Code, _previous.Label,
                    _previous.ValidFrom, _previous.ValidTo, _previous.Source, null));
                // Rethrows the main save's error so the outer catch shows it, not a restore
                // result. If the restore itself throws, that error is shown instead.
                throw;
            }
            // Only reached when the main save succeeds, with the saved set as returned by the save
            // function.
            Saved?.Invoke(this, dto);
        }
        catch (Exception ex)
        {
            // Shows the innermost exception's message, so a wrapped error still reaches the user.
            Error = ex.GetBaseException().Message;
        }
        finally
        {
            // Runs on success and failure alike, so the save command is enabled again after every
            // attempt.
            _isBusy = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
