/*
 * Reads one worksheet of an OpenXml workbook into a list of string arrays, one array per sheet
 * row, for callers such as the payroll variables reader. The document is opened read-only. The
 * first sheet that carries a relationship id is picked, and the shared string table is loaded once
 * into a list. For each cell, TextOf resolves its text and ColumnIndex turns its reference into an
 * array slot. Gaps in row numbers are filled with empty arrays, so list index i holds sheet row i
 * + 1. A row number or column reference past the SpreadsheetML limits throws InvalidDataException.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace QuadaNex.Client.Wpf.Services.Spreadsheets;

/// <summary>Reads the first sheet of a workbook as plain text rows (shared strings and inline strings).</summary>
public static class ExcelImport
{
    /// <summary>Largest row number a worksheet can hold (SpreadsheetML limit).</summary>
    private const uint MaxRows = 1_048_576;

    /// <summary>Largest column count a worksheet can hold (SpreadsheetML limit, column «XFD»).</summary>
    private const int MaxColumns = 16_384;

    public static IReadOnlyList<string[]> ReadRows(Stream stream)
    {
        // The document is disposed when the method returns, so every value is copied into plain
        // lists before then.
        using var document = SpreadsheetDocument.Open(stream, false);
        var workbook = document.WorkbookPart ?? throw new InvalidDataException("Le classeur est vide.");
        var sheets = workbook.Workbook.Sheets;
        // Sheets without a relationship id are skipped, and the first remaining one in workbook
        // order wins.
        var firstSheet = sheets?.Elements<Sheet>().FirstOrDefault(s => s.Id != null);
        // If the id does not resolve to a worksheet part, the first worksheet part in the package
        // is used instead.
        var sheetPart = firstSheet?.Id?.Value is { } id
                        && workbook.GetPartById(id) is WorksheetPart part
                            ? part
                            : workbook.WorksheetParts.FirstOrDefault() ?? throw new InvalidDataException("Le classeur ne contient aucune feuille.");

        // InnerText joins the rich-text runs of each item. With no table the list is empty, so
        // every shared-string lookup yields null.
        var shared = workbook.SharedStringTablePart?.SharedStringTable.Elements<SharedStringItem>()
                                .Select(i => i.InnerText).ToList() ?? [];
        var rows = new List<string[]>();

        foreach (var node in sheetPart.Worksheet.Descendants<Row>())
        {
            // Keyed by zero-based column, so sparse cells need no padding until the array is
            // built. A later cell with the same column overwrites an earlier one.
            var cells = new Dictionary<int, string>();
            foreach (var cell in node.Elements<Cell>())
            {
                var text = TextOf(cell, shared);
                // Blank cells are dropped, so they never widen a row.
                if (!string.IsNullOrWhiteSpace(text))
                {
                    cells[ColumnIndex(cell.CellReference?.Value)] = text.Trim();
                }
            }

            // Fill skipped row numbers with empty rows, preserving blank rows.
            var rowNumber = node.RowIndex?.Value ?? (uint)(rows.Count + 1);
            // The cap also keeps the cast to int in range and bounds the padding loop below.
            if (rowNumber > MaxRows)
            {
                throw new InvalidDataException("Le classeur contient un numéro de ligne invalide.");
            }

            var index = (int)rowNumber;
            // Example: with two rows stored and RowIndex 5, two empty rows are added so this row
            // lands at index 4. A RowIndex at or below the rows already stored adds no padding,
            // and the row is simply appended.
            while (rows.Count < index - 1)
            {
                rows.Add([]);
            }

            // The width comes from the highest filled column, and holes become null. Cells at
            // columns 0 and 3 give [a, null, null, d].
            var width = cells.Count == 0 ? 0 : cells.Keys.Max() + 1;
            rows.Add(Enumerable.Range(0, width).Select(i => cells.GetValueOrDefault(i)).ToArray());
        }

        return rows;
    }

    /// <summary>
    /// A shared index that does not parse or is out of range gives null, so the cell is dropped.
    /// Booleans become "1" or "0". Any other type, such as numbers or cached formula results, is
    /// returned as the raw stored text.
    /// </summary>
    private static string? TextOf(Cell cell, List<string> shared)
    {
        var raw = cell.CellValue?.Text;
        var type = cell.DataType?.Value;
        return type == CellValues.SharedString
                   ? int.TryParse(raw, CultureInfo.InvariantCulture, out var i) && i >= 0 && i < shared.Count
                         ? shared[i]
                         : null
                   : type == CellValues.InlineString
                       ? cell.InlineString?.InnerText
                       : type == CellValues.Boolean ? raw == "1" ? "1" : "0" : raw;
    }

    /// <summary>«AA12» → 26 (zero-based column index of the referenced cell).</summary>
    private static int ColumnIndex(string? reference)
    {
        var column = 0;
        // Only the leading letters count; the first digit ends the scan.
        foreach (var c in reference ?? string.Empty)
        {
            if (!char.IsLetter(c))
            {
                break;
            }
            // Base 26 with A = 1: "AA" gives 1 × 26 + 1 = 27, which is returned as 26.
            column = column * 26 + (char.ToUpperInvariant(c) - 'A' + 1);
            // Checking after each letter stops a long run of letters from overflowing int.
            if (column > MaxColumns)
            {
                throw new InvalidDataException("Le classeur contient une référence de cellule invalide.");
            }
        }

        // A missing reference or one with no letters maps to column 0.
        return Math.Max(column - 1, 0);
    }
}
