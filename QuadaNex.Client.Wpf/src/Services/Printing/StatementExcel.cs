/*
 * Turns payroll preview data into Excel workbooks. Each method lets a PrintData builder fill a
 * fresh dictionary, pulls its header and totals sub-dictionaries with Part, and maps the named
 * list to cell rows with Rows. It then hands the title, note, columns, rows and total row to
 * ExcelExport.Build. The column list, the key list passed to Rows and the total row line up by
 * position, so a new column needs an entry at the same place in all three.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services.Spreadsheets;

namespace QuadaNex.Client.Wpf.Services.Printing;

/// <summary>
/// Les états de la paie en classeur Excel : journal, état CNSS et AMO, ordre de virement. Les
/// lignes sont celles de l'aperçu (<see cref="PrintData"/>) : un état n'est calculé qu'à un endroit.
/// </summary>
internal static class StatementExcel
{
    /// <summary>
    /// Eight columns, eight row keys and eight total entries. The Nom key fills the Salarié column,
    /// and the two nulls after "Total" leave the Salarié and Jours total cells empty.
    /// </summary>
    public static byte[] Journal(string label, IReadOnlyList<PayslipDto> payslips)
    {
        var data = new Dictionary<string, object?>();
        // Must run before Part and Rows, which read the Journal, Totaux and Salaries keys from the
        // dictionary this call fills; a missing key throws KeyNotFoundException.
        PrintData.PayrollJournal(data, label, payslips);
        var header = Part(data, "Journal");
        var totals = Part(data, "Totaux");
        // The note's amount is formatted with N2 in the current culture, for example 12345.6 with
        // two decimals and that culture's separators, while the cells are left for ExcelExport to
        // type.
        return ExcelExport.Build("Journal", "Journal de paie — " + label,
            $"{header["NombreBulletins"]} bulletin(s) · Charges patronales : {totals["ChargesPatronales"]:N2}" + Draft(header),
            [
                new ExcelColumn("Matricule", ExcelFormat.Text, 12),
                new ExcelColumn("Salarié", ExcelFormat.Text, 28),
                new ExcelColumn("Jours", ExcelFormat.Quantity, 8),
                new ExcelColumn("Brut", ExcelFormat.Amount, 14),
                new ExcelColumn("Cotisations", ExcelFormat.Amount, 14),
                new ExcelColumn("IR", ExcelFormat.Amount, 12),
                new ExcelColumn("Autres retenues", ExcelFormat.Amount, 15),
                new ExcelColumn("Net à payer", ExcelFormat.Amount, 14),
            ],
            Rows(data, "Salaries", "Matricule", "Nom", "Jours", "Brut", "Cotisations", "ImpotRevenu", "Autres", "Net"),
            ["Total", null, null, totals["Brut"], totals["Cotisations"], totals["ImpotRevenu"], totals["Autres"], totals["Net"]]);
    }

    public static byte[] Social(string label, IReadOnlyList<PayslipDto> payslips, IReadOnlyDictionary<Guid, EmployeeDto> employees)
    {
        var data = new Dictionary<string, object?>();
        // Ten aligned columns. In the total row the Base AMO position is null, so that cell stays
        // empty while Base CNSS gets a total.
        PrintData.SocialStatement(data, label, payslips, employees);
        var header = Part(data, "Etat");
        var totals = Part(data, "Totaux");
        // The note carries both amounts to pay, CNSS then AMO, each formatted with N2.
        return ExcelExport.Build("CNSS et AMO", "État CNSS et AMO — " + label,
            $"{header["NombreBulletins"]} bulletin(s) · Total CNSS à verser : {totals["TotalCnss"]:N2} · " +
            $"Total AMO à verser : {totals["TotalAmo"]:N2}" + Draft(header),
            [
                new ExcelColumn("Matricule", ExcelFormat.Text, 12),
                new ExcelColumn("Salarié", ExcelFormat.Text, 28),
                new ExcelColumn("N° CNSS", ExcelFormat.Text, 14),
                new ExcelColumn("Jours", ExcelFormat.Quantity, 8),
                new ExcelColumn("Base CNSS", ExcelFormat.Amount, 14),
                new ExcelColumn("CNSS salarié", ExcelFormat.Amount, 14),
                new ExcelColumn("CNSS patronal", ExcelFormat.Amount, 14),
                new ExcelColumn("Base AMO", ExcelFormat.Amount, 14),
                new ExcelColumn("AMO salarié", ExcelFormat.Amount, 14),
                new ExcelColumn("AMO patronal", ExcelFormat.Amount, 14),
            ],
            Rows(data, "Salaries", "Matricule", "Nom", "NumeroCnss", "Jours", "BaseCnss", "CnssSalarie", "CnssPatronal",
                "BaseAmo", "AmoSalarie", "AmoPatronal"),
            ["Total", null, null, null, totals["BaseCnss"], totals["CnssSalarie"], totals["CnssPatronal"], null,
                totals["AmoSalarie"], totals["AmoPatronal"]]);
    }

    public static byte[] Transfers(string label, IReadOnlyList<PayslipDto> payslips, IReadOnlyDictionary<Guid, EmployeeDto> employees)
    {
        var data = new Dictionary<string, object?>();
        // Rows come from the Virements list rather than Salaries, one row per transfer; the note's
        // three counts are read from the Ordre part.
        PrintData.TransferOrder(data, label, payslips, employees);
        var order = Part(data, "Ordre");
        var totals = Part(data, "Totaux");
        // Only the Montant column gets a total, taken from the Net entry of Totaux.
        return ExcelExport.Build("Virements", "Ordre de virement — " + label,
            $"{order["NombreVirements"]} virement(s) · {order["PayesAutrement"]} salarié(s) payé(s) autrement · " +
            $"{order["SansRib"]} sans RIB" + Draft(order),
            [
                new ExcelColumn("Matricule", ExcelFormat.Text, 12),
                new ExcelColumn("Salarié", ExcelFormat.Text, 28),
                new ExcelColumn("Banque", ExcelFormat.Text, 20),
                new ExcelColumn("RIB", ExcelFormat.Text, 30),
                new ExcelColumn("Montant", ExcelFormat.Amount, 14),
            ],
            Rows(data, "Virements", "Matricule", "Nom", "Banque", "Rib", "Montant"),
            ["Total", null, null, null, totals["Net"]]);
    }

    /// <summary>
    /// Casts the sub-dictionary stored under key. A missing key throws KeyNotFoundException and a
    /// value of another type throws InvalidCastException, so these keys and the PrintData builders
    /// must agree.
    /// </summary>
    private static Dictionary<string, object?> Part(Dictionary<string, object?> data, string key) =>
        (Dictionary<string, object?>)data[key]!;

    /// <summary>Les lignes d'une liste de l'aperçu, colonne par colonne dans l'ordre des clés.</summary>
    private static IEnumerable<IReadOnlyList<object?>> Rows(Dictionary<string, object?> data, string list, params string[] keys) =>
        ((IEnumerable<Dictionary<string, object?>>)data[list]!)
        .Select(row => (IReadOnlyList<object?>)keys.Select(k => row.GetValueOrDefault(k)).ToList());

    /// <summary>
    /// Only a boxed true adds the draft warning; false or null gives an empty suffix, but a header
    /// without the EstBrouillon key throws.
    /// </summary>
    private static string Draft(Dictionary<string, object?> header) =>
        header["EstBrouillon"] is true ? " · Brouillon : certains bulletins ne sont pas validés" : string.Empty;
}
