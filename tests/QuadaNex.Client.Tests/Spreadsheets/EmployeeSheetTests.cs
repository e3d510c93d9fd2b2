using QuadaNex.Client.Wpf.Services.Spreadsheets;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Tests.Spreadsheets;

/// <summary>Les salariés saisis dans un classeur Excel et relus à l'import.</summary>
public sealed class EmployeeSheetTests
{
    [Fact]
    public void The_template_and_a_filled_sheet_are_read_back_as_employees()
    {
        // Le gabarit vierge : chacun de ses titres est reconnu et il n'a aucune ligne à importer.
        var blank = EmployeeSheet.Read(ExcelImport.ReadRows(new MemoryStream(EmployeeSheet.Template())), out var remarks);
        Assert.Empty(blank);
        Assert.Empty(remarks);

        // Une feuille remplie : des colonnes dans un autre ordre, une inconnue, une ligne blanche,
        // une date saisie en texte, un montant à la française et un nombre d'enfants illisible.
        var filled = ExcelExport.Build("Salariés", "Import", "",
        [
            new ExcelColumn("Matricule", ExcelFormat.Text, 12),
            new ExcelColumn("Nom", ExcelFormat.Text, 12),
            new ExcelColumn("Prénom", ExcelFormat.Text, 12),
            new ExcelColumn("Date d'entrée", ExcelFormat.Date, 12),
            new ExcelColumn("Salaire de base (DH)", ExcelFormat.Amount, 12),
            new ExcelColumn("Nb d'enfants", ExcelFormat.Integer, 12),
            new ExcelColumn("Genre", ExcelFormat.Text, 12),
            new ExcelColumn("Mode de paiement", ExcelFormat.Text, 12),
            new ExcelColumn("Remarque", ExcelFormat.Text, 12),
        ],
        [
            ["0042", "Alami", "Sara", new DateTime(2024, 3, 15), 5250.50m, 2, "Femme", "Chèque", "à revoir"],
            [null, null, null, null, null, null, null, null, null],
            ["7", "Bennani", "Ali", "01/02/2023", "4 000,00", "deux", "H", null, null],
        ]);
        var rows = EmployeeSheet.Read(ExcelImport.ReadRows(new MemoryStream(filled)), out var problems);

        // Lignes 1 et 2 : titre et note ; 3 : les titres ; la ligne blanche 5 est sautée.
        Assert.Equal(2, rows.Count);
        var sara = rows[0];
        Assert.Equal((4, "0042", "Alami", "Sara", Sex.Female), (sara.Line, sara.Number, sara.LastName, sara.FirstName, sara.Sex));
        Assert.Equal((new DateTime(2024, 3, 15), 5250.50m, 2, PaymentMethod.Cheque), (sara.HireDate, sara.BaseSalary, sara.Children, sara.Payment));
        var ali = rows[1];
        Assert.Equal((6, "7", Sex.Male), (ali.Line, ali.Number, ali.Sex));
        Assert.Equal((new DateTime(2023, 2, 1), 4000m, null), (ali.HireDate, ali.BaseSalary, ali.Children));
        Assert.Equal(
        [
            "Colonne « Remarque » non reconnue : elle est ignorée.",
            "Ligne 6 : « deux » n'est pas un nombre d'enfants, la cellule est ignorée.",
        ], problems);
    }
}
