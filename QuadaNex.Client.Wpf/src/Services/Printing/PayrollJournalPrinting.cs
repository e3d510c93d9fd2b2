/*
 * Builds the payroll documents (journal, state, book, CNSS/AMO statement and transfer order)
 * either as print previews through IPrintCoordinator or as spreadsheet bytes through
 * StatementExcel. Each entry point first loads full payslips. For a single period it loads one per
 * summary, and for a StatementRange it loads those of every period; it throws when none has been
 * calculated. Each preview dictionary starts with the coordinator's currency under "Devise" before
 * PrintData fills in the rest. Employees are looked up only for the social and transfer documents,
 * and the string constants are the kind keys that the range and export methods switch on.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Coordinators;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Spreadsheets;

namespace QuadaNex.Client.Wpf.Services.Printing;

/// <summary>
/// Impression des documents de la paie : journal, livre, état CNSS/AMO et
/// ordre de virement. Les aperçus et les fichiers réutilisent les mêmes
/// données : un document n'existe qu'à un endroit.
/// </summary>
internal static class PayrollJournalPrinting
{
    /// <summary>
    /// nameof yields the member name itself, so each key equals its own name; for example, Journal
    /// is "Journal". Callers pass these keys as the kind arguments.
    /// </summary>
    public const string State = nameof(State);
    public const string Book = nameof(Book);
    public const string Journal = nameof(Journal);
    public const string Social = nameof(Social);
    public const string Transfers = nameof(Transfers);

    /// <summary>
    /// Journal preview for one period: the summaries are expanded into calculated payslips,
    /// PrintData.PayrollJournal fills the dictionary, and the "JournalDePaie" template is shown
    /// under a title that ends with the period label.
    /// </summary>
    public static async Task PreviewAsync(IPrintCoordinator prints, IPayslipService payslips, PeriodDto period,
        IEnumerable<PayslipSummaryDto> summaries)
    {
        IReadOnlyList<PayslipDto> detailed = await LoadAsync(payslips, summaries);
        Dictionary<string, object> data = new() { ["Devise"] = prints.Currency };
        PrintData.PayrollJournal(data, period.Label, detailed);
        await prints.PreviewAsync("Journal de paie " + period.Label, data, ["JournalDePaie"]);
    }

    /// <summary>Aperçu imprimable de l'état de paie.</summary>
    public static async Task PreviewStateAsync(IPrintCoordinator prints, IPayslipService payslips, PeriodDto period,
        IEnumerable<PayslipSummaryDto> summaries)
    {
        IReadOnlyList<PayslipDto> detailed = await LoadAsync(payslips, summaries);
        Dictionary<string, object> data = new() { ["Devise"] = prints.Currency };
        PrintData.PayrollState(data, period.Label, detailed);
        await prints.PreviewAsync("État de paie " + period.Label, data, ["EtatDePaie"]);
    }

    public static async Task PreviewBookAsync(IPrintCoordinator prints, IPayslipService payslips, PeriodDto period,
        IEnumerable<PayslipSummaryDto> summaries)
    {
        IReadOnlyList<PayslipDto> detailed = await LoadAsync(payslips, summaries);
        Dictionary<string, object> data = new() { ["Devise"] = prints.Currency };
        PrintData.PayrollBook(data, period.Label, detailed);
        await prints.PreviewAsync("Livre de paie " + period.Label, data, ["LivreDePaie"]);
    }

    /// <summary>
    /// Works like the other previews, except that an employee map built from the loaded payslips is
    /// also handed to PrintData.
    /// </summary>
    public static async Task PreviewSocialAsync(IPrintCoordinator prints, IPayslipService payslips,
        IEmployeeService employees, PeriodDto period, IEnumerable<PayslipSummaryDto> summaries)
    {
        IReadOnlyList<PayslipDto> detailed = await LoadAsync(payslips, summaries);
        Dictionary<string, object> data = new() { ["Devise"] = prints.Currency };
        PrintData.SocialStatement(data, period.Label, detailed, await EmployeesAsync(employees, detailed));
        await prints.PreviewAsync("État CNSS et AMO " + period.Label, data, ["EtatCnssAmo"]);
    }

    public static async Task PreviewTransfersAsync(IPrintCoordinator prints, IPayslipService payslips,
        IEmployeeService employees, PeriodDto period, IEnumerable<PayslipSummaryDto> summaries)
    {
        IReadOnlyList<PayslipDto> detailed = await LoadAsync(payslips, summaries);
        Dictionary<string, object> data = new() { ["Devise"] = prints.Currency };
        PrintData.TransferOrder(data, period.Label, detailed, await EmployeesAsync(employees, detailed));
        await prints.PreviewAsync("Ordre de virement " + period.Label, data, ["OrdreDeVirement"]);
    }

    /// <summary>
    /// Only Journal, Social and Transfers have a spreadsheet form. State, Book or any other key
    /// throws ArgumentOutOfRangeException, but only after the payslips have been loaded. Employees
    /// are fetched only in the arms that need them.
    /// </summary>
    public static async Task<byte[]> ExportAsync(string kind, IPayslipService payslips, IEmployeeService employees,
        PeriodDto period, IEnumerable<PayslipSummaryDto> summaries)
    {
        IReadOnlyList<PayslipDto> detailed = await LoadAsync(payslips, summaries);
        return kind switch
        {
            Journal => StatementExcel.Journal(period.Label, detailed),
            Social => StatementExcel.Social(period.Label, detailed, await EmployeesAsync(employees, detailed)),
            Transfers => StatementExcel.Transfers(period.Label, detailed, await EmployeesAsync(employees, detailed)),
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null),
        };
    }

    /// <summary>
    /// Aperçu d'un document sur une plage de périodes, à partir des bulletins
    /// calculés de la plage.
    /// </summary>
    public static async Task PreviewRangeAsync(string kind, IPrintCoordinator prints, IPayslipService payslips,
        IEmployeeService employees, StatementRange range, int? fortnight, string? tag)
    {
        // The payslips of every period in the range are loaded once, and then each document
        // decides whether to aggregate them through StatementAggregator.
        IReadOnlyList<PayslipDto> detailed = await LoadRangeAsync(payslips, range, fortnight, tag);
        Dictionary<string, object> data = new() { ["Devise"] = prints.Currency };
        string label = range.Label;
        switch (kind)
        {
            case Journal:
                PrintData.PayrollJournal(data, label, StatementAggregator.Aggregate(detailed, range));
                await prints.PreviewAsync("Journal de paie " + label, data, ["JournalDePaie"]);
                break;
            case State:
                PrintData.PayrollState(data, label, StatementAggregator.Aggregate(detailed, range));
                await prints.PreviewAsync("État de paie " + label, data, ["EtatDePaie"]);
                break;
            // Book is the only range document built from the unaggregated payslips, so it keeps
            // every payslip loaded instead of the aggregator's output.
            case Book:
                PrintData.PayrollBook(data, label, detailed);
                await prints.PreviewAsync("Livre de paie " + label, data, ["LivreDePaie"]);
                break;
            case Social:
            {
                // The employee lookup reads the aggregated list, so the employee map matches the
                // rows being printed.
                IReadOnlyList<PayslipDto> aggregated = StatementAggregator.Aggregate(detailed, range);
                PrintData.SocialStatement(data, label, aggregated, await EmployeesAsync(employees, aggregated));
                await prints.PreviewAsync("État CNSS et AMO " + label, data, ["EtatCnssAmo"]);
                break;
            }
            // Transfers and unknown kinds end here, after the payslips have already been loaded.
            default:
                throw new ArgumentOutOfRangeException(nameof(kind), kind, null);
        }
    }

    public static async Task<byte[]> ExportRangeAsync(string kind, IPayslipService payslips, IEmployeeService employees,
        StatementRange range, int? fortnight, string? tag)
    {
        // Unlike the preview, aggregation happens before the switch, so both supported kinds,
        // Journal and Social, export aggregated rows. Any other kind throws.
        IReadOnlyList<PayslipDto> detailed =
            StatementAggregator.Aggregate(await LoadRangeAsync(payslips, range, fortnight, tag), range);
        return kind switch
        {
            Journal => StatementExcel.Journal(range.Label, detailed),
            Social => StatementExcel.Social(range.Label, detailed, await EmployeesAsync(employees, detailed)),
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null),
        };
    }

    private static async Task<IReadOnlyList<PayslipDto>> LoadRangeAsync(IPayslipService payslips, StatementRange range,
        int? fortnight, string? tag)
    {
        // The range's period ids go into a single service call, with fortnight and tag forwarded
        // unchanged. An empty result throws with the range label, so callers never receive an
        // empty list.
        IReadOnlyList<PayslipDto> result = await payslips.GetPayslipDetailsAsync([.. range.Periods.Select(p => p.Id)],
            fortnight, tag);
        return result.Count == 0 ? throw new InvalidOperationException("Aucun bulletin calculé sur " + range.Label + ".") : result;
    }

    /// <summary>
    /// Any kind other than Journal or Social, including State and Book, gets the transfer-order
    /// title.
    /// </summary>
    public static string FileTitle(string kind, PeriodDto period) => kind switch
    {
        Journal => "Journal de paie " + period.Label,
        Social => "État CNSS et AMO " + period.Label,
        _ => "Ordre de virement " + period.Label,
    };

    /// <summary>Bulletins détaillés, dans l'ordre du résumé ; ignore ceux non calculés.</summary>
    private static async Task<IReadOnlyList<PayslipDto>> LoadAsync(IPayslipService payslips,
        IEnumerable<PayslipSummaryDto> summaries)
    {
        // Summaries are fetched one at a time in enumeration order, so the result keeps the
        // summary order. A missing payslip, or one whose Result is null, is skipped rather than
        // treated as a failure.
        List<PayslipDto> result = [];
        foreach (PayslipSummaryDto summary in summaries)
        {
            PayslipDto? detailed = await payslips.GetPayslipAsync(summary.Id);
            if (detailed?.Result is not null)
            {
                result.Add(detailed);
            }
        }
        // Throws only when every summary was skipped. For example, three summaries with no
        // calculated result give an exception instead of an empty document.
        return result.Count == 0 ? throw new InvalidOperationException("Aucun bulletin calculé dans cette période.") : result;
    }

    private static async Task<IReadOnlyDictionary<Guid, EmployeeDto>> EmployeesAsync(IEmployeeService employees,
        IReadOnlyList<PayslipDto> payslips)
    {
        Dictionary<Guid, EmployeeDto> map = [];
        // Employee ids are deduplicated and Guid.Empty is left out, so ten payslips for four
        // employees cost four lookups. Employees the service cannot find are simply absent from
        // the map rather than causing an error.
        foreach (Guid id in payslips.Select(p => p.EmployeeId).Where(id => id != Guid.Empty).Distinct())
        {
            EmployeeDto? employee = await employees.GetEmployeeAsync(id);
            if (employee is not null)
            {
                map[id] = employee;
            }
        }
        return map;
    }
}
