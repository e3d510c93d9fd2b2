/*
 * Shows the accounting journal built from validated payslips for a chosen period and an optional
 * tag, and produces its Excel and CSV exports. The constructor starts LoadAsync, which lists
 * periods from newest to oldest and selects one. Setting Period or Tag runs LoadJournalAsync,
 * which fetches the journal, copies its lines and errors, and re-raises the computed properties.
 * The export commands only raise ExportRequested with "xlsx" or "csv"; Workbook and Csv build the
 * content from Lines. A version counter ensures that only the latest journal request applies its
 * result.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Windows.Input;
using Smartmill.Sdk.Wpf.Utils;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Spreadsheets;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Journal comptable des bulletins validés.
/// </summary>
public sealed class AccountingJournalViewModel : ObservableBase
{
    private readonly IExerciceService _exercices;
    private readonly IPayslipService _payslips;
    private PeriodDto? _period;
    private string _tag = string.Empty;
    private AccountingJournalDto? _journal;
    private string? _message;
    /// <summary>
    /// Each journal load increments this counter; a load whose number is no longer current drops
    /// its result.
    /// </summary>
    private int _loadVersion;

    public IBusyService Busy { get; } = new BusyService();
    public ObservableCollection<PeriodDto> Periods { get; } = [];
    public ObservableCollection<AccountingLineDto> Lines { get; } = [];
    public ObservableCollection<string> Errors { get; } = [];
    /// <summary>Demande d'export au format indiqué.</summary>
    public event EventHandler<string?>? ExportRequested;
    public string Title => "Journal comptable de paie";

    public AccountingJournalViewModel(IExerciceService exercices, IPayslipService payslips)
    {
        _exercices = exercices;
        _payslips = payslips;
        ExportExcelCommand = new RelayCommand(_ => ExportRequested?.Invoke(this, "xlsx"),
            _ => CanExport);
        ExportCsvCommand = new RelayCommand(_ => ExportRequested?.Invoke(this, "csv"),
            _ => CanExport);
        // The load is not awaited, and LoadAsync reports its own failures through Message.
        _ = LoadAsync();
    }

    public string? Tag
    {
        get => _tag;
        // Null is stored as an empty string, and an unchanged value does not start a reload.
        set { if (!Set(ref _tag, value ?? string.Empty)) return; _ = LoadJournalAsync(); }
    }

    public PeriodDto? Period
    {
        get => _period;
        set
        {
            if (!Set(ref _period, value)) return;
            _ = LoadJournalAsync();
        }
    }

    public string? Message
    {
        get => _message;
        private set => Set(ref _message, value);
    }

    public bool HasErrors => Errors.Count > 0;
    /// <summary>
    /// Export needs a loaded journal with no errors and at least one line.
    /// </summary>
    public bool CanExport => _journal is { Errors.Count: 0, Lines.Count: > 0 };
    public string ExportFileName => $"Journal de paie {Period?.Label}";
    public string? Summary => _journal is null ? null :
        $"{_journal.Payslips} bulletin(s) validé(s) · débit {_journal.TotalDebit:N2} · crédit {_journal.TotalCredit:N2} DH{(_journal.IsBalanced ? " · équilibré" : string.Empty)}";
    public bool IsBalanced => _journal?.IsBalanced ?? true;
    public string TotalDebitText => _journal is null ? string.Empty : $"{_journal.TotalDebit:N2}";
    public string TotalCreditText => _journal is null ? string.Empty : $"{_journal.TotalCredit:N2}";
    /// <summary>
    /// Empty when there are no lines. For example, a debit of 1 200,00 against a credit of 1 150,00
    /// gives "écart de 50,00 DH (débit supérieur au crédit)".
    /// </summary>
    public string GapText => _journal is not { Lines.Count: > 0 } ? string.Empty :
        _journal.IsBalanced
            ? "Total : journal équilibré (débit = crédit)"
            : $"Total : écart de {Math.Abs(_journal.TotalDebit - _journal.TotalCredit):N2} DH ({(_journal.TotalDebit > _journal.TotalCredit ? "débit supérieur au crédit" : "crédit supérieur au débit")})";

    public ICommand ExportExcelCommand { get; }
    public ICommand ExportCsvCommand { get; }

    /// <summary>
    /// Every row carries the journal date, zero amounts become empty cells, and the last row totals
    /// the Debit and Credit columns over Lines.
    /// </summary>
    public byte[] Workbook() => ExcelExport.Build("Journal de paie", $"Journal de paie — {_journal?.PeriodLabel}", $"Écritures au {_journal?.Date:dd/MM/yyyy}",
        [new ExcelColumn("Date", ExcelFormat.Date, 12), new ExcelColumn("Libellé", ExcelFormat.Text, 44),
         new ExcelColumn("Compte", ExcelFormat.Text, 14), new ExcelColumn("Débit", ExcelFormat.Amount, 16), new ExcelColumn("Crédit", ExcelFormat.Amount, 16)],
        Lines.Select(l => (IReadOnlyList<object?>)new object?[] { _journal!.Date, l.Label, l.Account,
                l.Debit == 0 ? null : l.Debit, l.Credit == 0 ? null : l.Credit }),
        ["Total", null, null, Lines.Sum(l => l.Debit), Lines.Sum(l => l.Credit)]);

    public string Csv()
    {
        // The fixed French culture writes decimal commas, so 1234.5 becomes 1234,50, which does
        // not clash with the semicolon separator.
        CultureInfo culture = CultureInfo.GetCultureInfo("fr-FR");
        StringBuilder builder = new("Date;Libellé;Compte;Débit;Crédit\r\n");
        foreach (AccountingLineDto line in Lines)
            builder.Append(_journal!.Date.ToString("dd/MM/yyyy", culture)).Append(';')
                .Append(Quote(line.Label)).Append(';').Append(line.Account).Append(';')
                .Append(line.Debit.ToString("0.00", culture)).Append(';').Append(line.Credit.ToString("0.00", culture)).Append("\r\n");
        return builder.ToString();
    }

    /// <summary>
    /// Only labels are quoted: a value holding ; or " is wrapped in quotes with its inner quotes
    /// doubled, so a"b;c becomes "a""b;c".
    /// </summary>
    private static string Quote(string value) =>
        value.Contains(';') || value.Contains('"') ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;

    private async Task LoadAsync()
    {
        try
        {
            // Periods are ordered by newest year first, then by newest month.
            foreach (PeriodDto period in (await _exercices.GetPeriodsAsync()).OrderByDescending(p => p.Year).ThenByDescending(p => p.Month))
                Periods.Add(period);
            // The period containing today is chosen, otherwise the newest one; setting Period
            // starts the first journal load.
            Period = Periods.FirstOrDefault(p => p.StartDate <= DateTime.Today && p.EndDate >= DateTime.Today) ?? Periods.FirstOrDefault();
        }
        catch (Exception exception)
        {
            Message = "Les périodes n'ont pas pu être chargées : " + exception.GetBaseException().Message;
        }
    }

    private async Task LoadJournalAsync()
    {
        if (Period is not { } period) return;
        // This is taken before the await, so any later Period or Tag change makes this load stale.
        int version = ++_loadVersion;
        using IDisposable working = Busy.Begin("Préparation du journal comptable…");
        Message = null;
        try
        {
            // A blank tag is sent as null, and any other tag is trimmed.
            var journal = await _payslips.GetAccountingJournalAsync(period.Id, string.IsNullOrWhiteSpace(Tag) ? null : Tag.Trim());
            // A newer request started while this one was waiting, so its result is dropped.
            if (version != _loadVersion) return;
            _journal = journal;
            Lines.Clear();
            foreach (AccountingLineDto line in _journal.Lines) Lines.Add(line);
            Errors.Clear();
            foreach (string error in _journal.Errors) Errors.Add(error);
            Message = _journal.Errors.Count == 0
                ? "Journal équilibré : il peut être exporté."
                : $"{_journal.Errors.Count} point(s) à corriger avant de pouvoir exporter.";
        }
        catch (Exception exception)
        {
            // Failures of stale loads are ignored as well, so they cannot clear a newer journal.
            if (version != _loadVersion) return;
            _journal = null;
            Lines.Clear();
            Errors.Clear();
            Message = "Le journal n'a pas pu être préparé : " + exception.GetBaseException().Message;
        }
        finally
        {
            // This also runs after a stale return, so the notifications reflect whatever the
            // newest load has left.
            OnPropertyChanged(nameof(Summary));
            foreach (string property in new[] { nameof(IsBalanced), nameof(TotalDebitText),
                nameof(TotalCreditText), nameof(GapText) })
                OnPropertyChanged(property);
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(CanExport));
            // The export commands' CanExport depends on _journal, so WPF must query them again.
            CommandManager.InvalidateRequerySuggested();
        }
    }

}
