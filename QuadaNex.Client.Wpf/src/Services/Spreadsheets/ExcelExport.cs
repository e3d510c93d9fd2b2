/*
 * Builds a one-sheet .xlsx in memory. Build writes the package and numbers rows from 1: title,
 * note, headers, then data from row 4. Line turns each row into cells, CellOf picks between a
 * numeric value and an inline string, and StyleOf chooses a cell style from the column format.
 * Style indices depend on the order of CellFormats written by Stylesheet, so Formats, the style
 * constants and that method must change together.
 */
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace QuadaNex.Client.Wpf.Services.Spreadsheets;

/// <summary>
/// Écrit un classeur Excel (.xlsx) d'une seule feuille : un titre, une ligne de note, la ligne des
/// titres de colonnes, les lignes puis, s'il y en a une, la ligne de totaux en gras. Les nombres et
/// les dates restent des valeurs (Excel peut les additionner) ; <see cref="ExcelImport"/> relit la feuille.
/// </summary>
public static class ExcelExport
{
    /// <summary>Les formats de colonne, dans l'ordre des styles de cellule écrits par <see cref="Stylesheet"/>.</summary>
    private static readonly ExcelFormat[] Formats =
        [ExcelFormat.Text, ExcelFormat.Amount, ExcelFormat.Quantity, ExcelFormat.Percent, ExcelFormat.Integer, ExcelFormat.Date];

    // Styles fixes, puis un style par format (normal), puis un par format (gras, ligne de totaux).
    private const uint TitleStyle = 1;
    private const uint NoteStyle = 2;
    private const uint HeaderStyle = 3;
    /// <summary>
    /// Styles 4 to 9 are the six formats in normal weight, and 10 to 15 are the same formats in
    /// bold.
    /// </summary>
    private const uint FirstFormatStyle = 4;

    public static byte[] Build(
        string sheetName,
        string title,
        string note,
        IEnumerable<ExcelColumn> columns,
        IEnumerable<IReadOnlyList<object?>> rows,
        IReadOnlyList<object?>? totalRow = null)
    {
        // Materialized once, because the columns are read for widths, headers and each cell's
        // format.
        var list = columns.ToList();
        using var stream = new MemoryStream();
        using (var document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
        {
            var workbook = document.AddWorkbookPart();
            workbook.Workbook = new Workbook();
            workbook.AddNewPart<WorkbookStylesPart>().Stylesheet = Stylesheet();

            var sheetPart = workbook.AddNewPart<WorksheetPart>();
            var data = new SheetData();
            // Incremented before each Line call, so row indices are 1-based and consecutive.
            uint index = 0;

            data.Append(Line(++index, [title], _ => TitleStyle));
            data.Append(Line(++index, [note], _ => NoteStyle));
            data.Append(Line(++index, list.Select(c => (object?)c.Header).ToList(), _ => HeaderStyle));
            foreach (var row in rows)
                data.Append(Line(++index, row, c => StyleOf(list, c, bold: false), list));
            // The total row goes bold through StyleOf; for example, an Amount column gets 4 + 1 +
            // 6 = style 11.
            if (totalRow is not null)
                data.Append(Line(++index, totalRow, c => StyleOf(list, c, bold: true), list));

            var widths = new Columns(list.Select((c, i) => new Column
            {
                Min = (uint)(i + 1), Max = (uint)(i + 1), Width = c.Width, CustomWidth = true,
            }));
            // An empty Columns element is not valid in a worksheet, so it is left out when there
            // are no columns. When present, it comes before SheetData.
            sheetPart.Worksheet = list.Count > 0 ? new Worksheet(widths, data) : new Worksheet(data);

            // Id ties the sheet to the worksheet part's relationship; SheetId is 1 because the
            // workbook holds only this sheet.
            workbook.Workbook.AppendChild(new Sheets(new Sheet
            {
                Id = workbook.GetIdOfPart(sheetPart),
                SheetId = 1,
                Name = SheetName(sheetName),
            }));
        }

        // Read after the using block, because disposing the document is what writes its parts into
        // the stream.
        return stream.ToArray();
    }

    private static Row Line(uint index, IReadOnlyList<object?> values, Func<int, uint> style, IReadOnlyList<ExcelColumn>? columns = null)
    {
        var row = new Row { RowIndex = index };
        for (var c = 0; c < values.Count; c++)
        {
            // A null value writes no cell, and the following values keep their columns because the
            // reference is built from the position c.
            if (values[c] is null)
                continue;
            // Une colonne de texte garde tout en texte : un matricule « 0042 » reste « 0042 ».
            var asText = columns is not null && c < columns.Count && columns[c].Format == ExcelFormat.Text;
            row.Append(CellOf(Reference(c, index), values[c]!, asText, style(c)));
        }

        return row;
    }

    private static Cell CellOf(string reference, object value, bool asText, uint style)
    {
        var cell = new Cell { CellReference = reference, StyleIndex = style };
        // Numbers are written in invariant culture; for example, decimal 1234.5 is stored as
        // 1234.5. Bool is not listed, so it falls through to text. In a Text column nothing
        // becomes a number.
        var number = asText ? null : value switch
        {
            decimal d => d.ToString(CultureInfo.InvariantCulture),
            double d => d.ToString("R", CultureInfo.InvariantCulture),
            float f => f.ToString("R", CultureInfo.InvariantCulture),
            int or long or short or byte or uint or ulong => Convert.ToString(value, CultureInfo.InvariantCulture),
            // Une date est le nombre de jours d'Excel, affiché par le style de la colonne.
            DateTime t => t.ToOADate().ToString(CultureInfo.InvariantCulture),
            DateOnly d => d.ToDateTime(TimeOnly.MinValue).ToOADate().ToString(CultureInfo.InvariantCulture),
            _ => null,
        };
        if (number is not null)
        {
            cell.CellValue = new CellValue(number);
            cell.DataType = CellValues.Number;
            return cell;
        }

        // Reached for text columns and non-numeric values. Here a DateTime becomes a text date,
        // and other formattable values use French formatting; for example, decimal 1234.5 becomes
        // 1234,5.
        var text = value switch
        {
            bool b => b ? "Oui" : "Non",
            DateTime t => t.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.GetCultureInfo("fr-FR")),
            _ => value.ToString() ?? string.Empty,
        };
        cell.DataType = CellValues.InlineString;
        // Preserve keeps leading and trailing spaces in the text.
        cell.InlineString = new InlineString(new Text(text) { Space = SpaceProcessingModeValues.Preserve });
        return cell;
    }

    private static uint StyleOf(IReadOnlyList<ExcelColumn> columns, int column, bool bold)
    {
        // Cells past the declared columns fall back to the Text style.
        var format = column < columns.Count ? columns[column].Format : ExcelFormat.Text;
        // For example, Percent in normal weight gives 4 + 3 = 7, the style with number format 164;
        // bold adds the six formats' count.
        return FirstFormatStyle + (uint)Array.IndexOf(Formats, format) + (bold ? (uint)Formats.Length : 0);
    }

    /// <summary>« A1 », « AB12 ».</summary>
    private static string Reference(int column, uint row)
    {
        var name = string.Empty;
        // Bijective base 26: for column index 27, c = 28 gives 'B', then c = 1 gives 'A', so the
        // name is AB.
        for (var c = column + 1; c > 0; c = (c - 1) / 26)
            name = (char)('A' + (c - 1) % 26) + name;
        return name + row.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>Un nom de feuille valide pour Excel : 31 caractères au plus, sans : \ / ? * [ ].</summary>
    private static string SheetName(string name)
    {
        var clean = new string(name.Select(c => ":\\/?*[]".Contains(c) ? ' ' : c).ToArray()).Trim();
        // For example, a name made only of forbidden characters, such as "/?", trims to empty and
        // becomes Feuille1; longer names are cut to 31 characters.
        return clean.Length == 0 ? "Feuille1" : clean.Length > 31 ? clean[..31] : clean;
    }

    private static Stylesheet Stylesheet()
    {
        // Formats numériques : 49 texte, 4 « # ##0,00 », 0 standard, 3 « # ##0 », 14 date courte ;
        // le taux (exprimé en pour cent, 4,48) a son format propre, 164.
        uint[] numberFormats = [49, 4, 0, 164, 3, 14];
        // Indices 0 to 3 are the default, the title (font 1), the note (font 2) and the header
        // style; they must keep the values of the constants above.
        var formats = new CellFormats(
            new CellFormat(),
            new CellFormat { FontId = 1, ApplyFont = true },
            new CellFormat { FontId = 2, ApplyFont = true },
            new CellFormat(new Alignment { WrapText = true, Vertical = VerticalAlignmentValues.Center })
            {
                // Header cells use bold font 3, the solid grey fill 2 and the thin bottom border
                // 1, and they are wrapped and vertically centred.
                FontId = 3, FillId = 2, BorderId = 1, ApplyFont = true, ApplyFill = true, ApplyBorder = true, ApplyAlignment = true,
            });
        // Normal styles come first, then bold ones, each in the numberFormats order that matches
        // Formats.
        foreach (var bold in new[] { false, true })
            foreach (var id in numberFormats)
                formats.Append(new CellFormat
                {
                    NumberFormatId = id, ApplyNumberFormat = true, FontId = bold ? 3u : 0u, ApplyFont = bold,
                });

        // Custom number format ids start at 164 in SpreadsheetML, and lower ids are built in. The
        // first two fills are the pair Excel reserves, none and gray125, so the header's solid
        // fill is index 2.
        return new Stylesheet(
            new NumberingFormats(new NumberingFormat { NumberFormatId = 164, FormatCode = "0.00\" %\"" }),
            new Fonts(
                new Font(new FontSize { Val = 11 }, new FontName { Val = "Calibri" }),
                new Font(new Bold(), new FontSize { Val = 14 }, new FontName { Val = "Calibri" }),
                new Font(new Italic(), new FontSize { Val = 10 }, new Color { Rgb = "FF6B7280" }, new FontName { Val = "Calibri" }),
                new Font(new Bold(), new FontSize { Val = 11 }, new FontName { Val = "Calibri" })),
            new Fills(
                new Fill(new PatternFill { PatternType = PatternValues.None }),
                new Fill(new PatternFill { PatternType = PatternValues.Gray125 }),
                new Fill(new PatternFill(new ForegroundColor { Rgb = "FFE5E7EB" }) { PatternType = PatternValues.Solid })),
            new Borders(
                new Border(),
                new Border(new LeftBorder(), new RightBorder(), new TopBorder(),
                    new BottomBorder(new Color { Rgb = "FF9CA3AF" }) { Style = BorderStyleValues.Thin }, new DiagonalBorder())),
            new CellStyleFormats(new CellFormat()),
            formats);
    }
}
