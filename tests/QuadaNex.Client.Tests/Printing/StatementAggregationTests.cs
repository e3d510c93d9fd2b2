using System.Globalization;
using QuadaNex.Client.Wpf.Services.Printing;
using QuadaNex.Client.Wpf.Services.Spreadsheets;

namespace QuadaNex.Client.Tests.Printing;

/// <summary>Les états sur une plage de périodes : les bulletins regroupés par salarié ou par mois, puis le journal en Excel.</summary>
public sealed class StatementAggregationTests
{
    [Fact]
    public void A_range_is_summed_per_employee_or_per_month_and_exported_as_a_journal()
    {
        var january = Slips.Period(1, "Janvier 2025");
        var february = Slips.Period(2, "Février 2025");
        Guid sara = Guid.NewGuid(), ali = Guid.NewGuid();
        // Sara : 4 000 chaque mois, 500 d'avance en février ; Ali : 6 000 en janvier, 150 d'IR.
        var payslips = new[]
        {
            Slips.Slip(sara, "0042", "ALAMI Sara", january, 4000m, 179.20m, 90.40m, 0m),
            Slips.Slip(ali, "7", "BENNANI Ali", january, 6000m, 268.80m, 135.60m, 150m),
            Slips.Slip(sara, "0042", "ALAMI Sara", february, 4000m, 179.20m, 90.40m, 0m, 500m),
        };

        var byMonth = StatementAggregator.Aggregate(payslips, new StatementRange([january, february], StatementLayout.ByMonth));
        Assert.Equal([("Janvier 2025", 10_000m), ("Février 2025", 4000m)], byMonth.Select(p => (p.EmployeeName, p.Result.GrossSalary)));

        var range = new StatementRange([january, february], StatementLayout.ByEmployee);
        var byEmployee = StatementAggregator.Aggregate(payslips, range);
        // Sara sur deux mois : 52 jours, 8 000 de brut, sa ligne CNSS fusionnée au même taux.
        var saraRow = byEmployee[0];
        Assert.Equal(("0042", 52m, 8000m, 6960.80m), (saraRow.EmployeeNumber, saraRow.Result.PaidDays, saraRow.Result.GrossSalary, saraRow.Result.NetSalary));
        var cnss = Assert.Single(saraRow.Result.Lines, l => l.Code == "CNSS");
        Assert.Equal((8000m, 4.48m, 358.40m), (cnss.Base, cnss.Rate, cnss.EmployeeAmount));

        // Le journal : une ligne par salarié et le total ; cotisations = CNSS + AMO, autres = avance.
        var sheet = ExcelImport.ReadRows(new MemoryStream(StatementExcel.Journal(range.Label, byEmployee)));
        Assert.Equal("Journal de paie — Janvier 2025 à Février 2025", sheet[0][0]);
        Assert.StartsWith("2 bulletin(s)", sheet[1][0]);
        Assert.Equal(
        [
            ["0042", "ALAMI Sara", 52m, 8000m, 539.20m, 0m, 500m, 6960.80m],
            ["7", "BENNANI Ali", 26m, 6000m, 404.40m, 150m, 0m, 5445.60m],
            ["Total", null, null, 14_000m, 943.60m, 150m, 500m, 12_406.40m],
        ], sheet.Skip(3).Select(Values));
    }

    /// <summary>Une ligne relue : matricule et nom en texte, le reste en nombres.</summary>
    private static object?[] Values(string[] row) =>
        [.. row.Select((cell, i) => i >= 2 && cell is not null ? decimal.Parse(cell, CultureInfo.InvariantCulture) : (object?)cell)];
}
