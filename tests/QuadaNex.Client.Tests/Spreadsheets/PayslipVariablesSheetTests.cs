using QuadaNex.Client.Wpf.Services.Spreadsheets;

namespace QuadaNex.Client.Tests.Spreadsheets;

/// <summary>La feuille des variables du mois : exportée pour les salariés de la période, relue une fois remplie.</summary>
public sealed class PayslipVariablesSheetTests
{
    [Fact]
    public void The_variables_template_is_filled_and_read_back()
    {
        var template = PayslipVariablesSheet.Template("Janvier 2025", [("0042", "ALAMI Sara"), ("7", "BENNANI Ali")], ["Prime de rendement"]);
        var sheet = ExcelImport.ReadRows(new MemoryStream(template)).ToList();

        // Titre, note, titres de colonnes (les neuf fixes puis la prime), une ligne par salarié.
        Assert.Equal(5, sheet.Count);
        Assert.Equal("Variables de paie Janvier 2025", Assert.Single(sheet[0]));
        Assert.Equal(
            ["Matricule", "Salarié", "Jours non payés", "Jours fériés travaillés", "HS 25 %", "HS 50 %", "HS 100 %",
             "Avance", "Heures travaillées", "Prime de rendement"], sheet[2]);
        Assert.Equal(["0042", "ALAMI Sara"], sheet[3]);

        // Ce que l'opérateur saisit dans Excel, relu en texte comme le rend ExcelImport.
        sheet[3] = ["0042", "ALAMI Sara", "2", null!, "4,5", null!, "1", "500", null!, "300"];
        sheet[4] = ["7", "BENNANI Ali", "-1", null!, null!, null!, null!, null!, null!, "abc"];
        var rows = PayslipVariablesSheet.Read(sheet, out var problems);

        Assert.Equal(2, rows.Count);
        var sara = rows[0];
        Assert.Equal(("0042", 2m, null, 4.5m, null, 1m, 500m, null),
            (sara.EmployeeNumber, sara.UnpaidDays, sara.WorkedHolidays, sara.Overtime25, sara.Overtime50, sara.Overtime100, sara.Advance, sara.HoursWorked));
        var bonus = Assert.Single(sara.Earnings!);
        Assert.Equal(("Prime de rendement", 300m), (bonus.Key, bonus.Value));
        // Rien de lisible pour Ali : aucune variable à changer, aucune prime.
        var ali = rows[1];
        Assert.Equal(("7", null, null), (ali.EmployeeNumber, ali.UnpaidDays, ali.Advance));
        Assert.Null(ali.Earnings);
        Assert.Equal(
        [
            "Ligne 5 (7) : « -1 » n'est pas un nombre positif, la cellule est ignorée.",
            "Ligne 5 (7) : « abc » n'est pas un montant positif pour « Prime de rendement », la cellule est ignorée.",
        ], problems);
    }
}
