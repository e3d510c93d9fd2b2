/*
 * Writes and reads back the payroll variables workbook. Template builds, through
 * ExcelExport.Build, one row per staff member with the matricule and name filled and every
 * variable cell blank. It also appends one Amount column for each earnings label. Read takes rows
 * as produced by ExcelImport.ReadRows and finds the header row by classifying titles with Classify
 * and Normalize. Unclassified titles that are not name columns become bonus columns. It returns
 * one PayslipVariableRow per row that has a matricule. Unreadable values are not thrown; they are
 * gathered as French messages in the out list.
 */
using System.Globalization;
using System.Text;
using QuadaNex.Application.Commands;

namespace QuadaNex.Client.Wpf.Services.Spreadsheets;

/// <summary>
/// The editable «variables du cycle» worksheet: one row per staff member (matricule + name are identifiers, never recalculated),
/// with the payroll variables often edited in bulk. A blank cell leaves a variable untouched; a bonus set to 0 removes that payment.
/// </summary>
public static class PayslipVariablesSheet
{
    /// <summary>Staff screen: the fixed columns; one extra column per eligible bonus or indemnity (its label) is appended by <see cref="Template" />.</summary>
    public static byte[] Template(
        string periodLabel,
        IEnumerable<(string Number, string Name)> staff,
        IReadOnlyList<string>? earnings = null)
    {
        // A null earnings list means no bonus columns.
        var bonuses = earnings ?? Array.Empty<string>();
        var columns = new List<ExcelColumn>
        {
            new("Matricule", ExcelFormat.Text, 12),
            new("Salarié", ExcelFormat.Text, 28),
            new("Jours non payés", ExcelFormat.Quantity, 14),
            new("Jours fériés travaillés", ExcelFormat.Quantity, 20),
            new("HS 25 %", ExcelFormat.Quantity, 10),
            new("HS 50 %", ExcelFormat.Quantity, 10),
            new("HS 100 %", ExcelFormat.Quantity, 10),
            new("Avance", ExcelFormat.Amount, 12),
            new("Heures travaillées", ExcelFormat.Quantity, 18)
        };
        // The width is the label length + 4, clamped to 12–30: a 5-character label gets 12, a
        // 40-character one gets 30.
        columns.AddRange(bonuses.Select(label => new ExcelColumn(label, ExcelFormat.Amount,
            Math.Clamp(label.Length + 4, 12d, 30d))));
        return ExcelExport.Build("Variables",
            $"Variables de paie {periodLabel}",
            "Laissez vide ce qui ne change pas ; saisissez 0 pour remettre à zéro. Les heures supplémentaires sont par taux (25 %, 50 %, 100 %). "
            + "Une colonne portant le nom (ou le code) d'une prime ou indemnité du catalogue la donne au bulletin ; 0 la retire.",
            columns,
            staff.Select(s => (IReadOnlyList<object?>)new List<object?> { s.Number, s.Name }
                .Concat(Enumerable.Repeat((object?)null, 7 + bonuses.Count)).ToList()));
    }

    /// <summary>Reads the worksheet back; header-driven (column titles addressed by name) so reordering the columns is harmless.</summary>
    public static IReadOnlyList<PayslipVariableRow> Read(IReadOnlyList<string[]> sheet, out IReadOnlyList<string> problems)
    {
        var issues = new List<string>();
        // problems shares the same list, so messages added later are visible to the caller.
        problems = issues;
        var headerIndex = -1;
        var columns = new Dictionary<Field, int>();
        // Rows are scanned from the top, and the loop stops at the first row that qualifies as a
        // header.
        for (var row = 0; row < sheet.Count && headerIndex < 0; row++)
        {
            var found = new Dictionary<Field, int>();
            for (var col = 0; col < sheet[row].Length; col++)
            {
                // The first column for a field wins; later duplicate titles for that field are
                // ignored.
                if (Classify(sheet[row][col]) is { } field && !found.ContainsKey(field))
                {
                    found[field] = col;
                }
            }

            // A title line holding only "Matricule" is not enough; at least one variable column
            // must also be recognised.
            if (found.ContainsKey(Field.Number) && found.Count > 1)
            {
                headerIndex = row;
                columns = found;
            }
        }

        if (headerIndex < 0)
        {
            issues.Add("Aucune ligne de titres reconnue : la feuille doit avoir une colonne « Matricule » et au moins une colonne de variables (jours non payés, HS 25 %, avance…).");
            return [];
        }

        // Columns already mapped to a field cannot also become bonus columns.
        var taken = columns.Values.ToHashSet();
        var bonusColumns = new List<(string Title, int Index)>();
        for (var col = 0; col < sheet[headerIndex].Length; col++)
        {
            var title = sheet[headerIndex][col];
            if (taken.Contains(col) || string.IsNullOrWhiteSpace(title))
            {
                continue;
            }

            var normalized = Normalize(title);
            // Identity columns such as "Salarié" (normalised to "salarie") are never read as
            // bonuses.
            if (normalized is "salarie" or "nom" or "prenom" or "nomprenom" or "designation")
            {
                continue;
            }

            // Titles equal after normalisation keep only their first column.
            if (bonusColumns.All(e => Normalize(e.Title) != normalized))
            {
                bonusColumns.Add((title!.Trim(), col));
            }
        }

        var rows = new List<PayslipVariableRow>();
        var filled = new HashSet<string>();
        var rejected = new List<(int Row, string Number, string Title, string Text)>();
        // Every row below the header is read. A row without a matricule is skipped.
        for (var r = headerIndex + 1; r < sheet.Count; r++)
        {
            var cells = sheet[r];
            // Cell yields null for rows shorter than the mapped column, since imported arrays end
            // at the last non-blank cell. A null cell means the variable is left unchanged.
            string? Cell(Field f)
                => columns.TryGetValue(f, out var i) && i < cells.Length ? cells[i] : null;
            decimal? Number(Field f)
            {
                var text = Cell(f);
                if (text is null)
                {
                    return null;
                }

                // A negative or unparseable value is reported and treated as blank.
                if (TryParse(text, out var value) && value >= 0)
                {
                    return value;
                }

                // r + 1 is the sheet's own row number, because the import pads missing rows.
                issues.Add($"Ligne {r + 1} ({Cell(Field.Number)}) : « {text} » n'est pas un nombre positif, la cellule est ignorée.");
                return null;
            }

            var number = Cell(Field.Number);
            if (string.IsNullOrWhiteSpace(number))
            {
                continue;
            }

            // The dictionary stays null when no bonus cell in the row holds a value.
            Dictionary<string, decimal?>? bonuses = null;
            foreach (var (title, index) in bonusColumns)
            {
                if (index >= cells.Length || string.IsNullOrWhiteSpace(cells[index]))
                {
                    continue;
                }

                var text = cells[index];
                if (TryParse(text, out var value) && value >= 0)
                {
                    (bonuses ??= new Dictionary<string, decimal?>())[title] = value;
                    filled.Add(title);
                }
                else
                {
                    // Rejections are held back, because whether they are reported per cell or per
                    // column depends on the whole sheet.
                    rejected.Add((r + 1, number, title, text));
                }
            }

            rows.Add(new PayslipVariableRow(
                number,
                Number(Field.Unpaid),
                Number(Field.WorkedHolidays),
                Number(Field.DaysWorked),
                Number(Field.Overtime25),
                Number(Field.Overtime50),
                Number(Field.Overtime100),
                Number(Field.Advance),
                Number(Field.HoursWorked),
                bonuses));
        }

        // A column where no cell parsed, such as "Observations" containing "RAS", gets one message
        // saying it is ignored. Otherwise each bad cell is reported on its own.
        foreach (var group in rejected.GroupBy(u => u.Title))
        {
            if (!filled.Contains(group.Key))
            {
                issues.Add($"Colonne « {group.Key} » : elle ne contient aucun montant (« {group.First().Text} »…), elle est ignorée.");
            }
            else
            {
                issues.AddRange(group.Select(u => $"Ligne {u.Row} ({u.Number}) : « {u.Text} » n'est pas un montant positif pour « {u.Title} », la cellule est ignorée."));
            }
        }

        return rows;
    }

    private enum Field
    {
        Number,
        Unpaid,
        WorkedHolidays,
        DaysWorked,
        Overtime25,
        Overtime50,
        Overtime100,
        Advance,
        HoursWorked
    }

    /// <summary>
    /// Order matters: "Jours fériés travaillés" also contains "travaille", and "heurestravaillees"
    /// does too, so the holiday and hours tests come before days worked. "N°" normalises to "n" and
    /// is read as the matricule.
    /// </summary>
    private static Field? Classify(string? title)
    {
        var t = Normalize(title);
        if (t.Length == 0)
        {
            return null;
        }

        if (t is "matricule" or "numero" or "n" || t.StartsWith("matricule", StringComparison.Ordinal))
        {
            return Field.Number;
        }

        if (t.Contains("avance") || t.Contains("acompte"))
        {
            return Field.Advance;
        }

        if (t.Contains("ferie"))
        {
            return Field.WorkedHolidays;
        }

        if (t.Contains("nonpaye") || t.Contains("absence"))
        {
            return Field.Unpaid;
        }

        if (t.Contains("heurestravaill") || t.Contains("heuretravaill"))
        {
            return Field.HoursWorked;
        }

        if (t.Contains("travaille"))
        {
            return Field.DaysWorked;
        }

        if (t.StartsWith("hs", StringComparison.Ordinal) || t.Contains("heuressup") || t.Contains("heuresup"))
        {
            // "HS 25 %" becomes "hs25". An overtime title with no 25, 50 or 100 returns null, so
            // it falls through to the bonus columns.
            return t.Contains("100")
                ? Field.Overtime100
                : t.Contains("50")
                    ? Field.Overtime50
                    : t.Contains("25") ? Field.Overtime25 : null;
        }

        return null;
    }

    /// <summary>Title normalised used for matching: lower-cased, diacritics removed, non alphanumerics dropped ("Jours non payés" → "joursnonpayes").</summary>
    private static string Normalize(string? text)
    {
        // FormD splits "é" into "e" plus a combining mark, and that mark is dropped.
        var builder = new StringBuilder();
        foreach (var c in (text ?? string.Empty).Normalize(NormalizationForm.FormD))
        {
            if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark && char.IsLetterOrDigit(c))
            {
                builder.Append(char.ToLowerInvariant(c));
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Commas become dots and ordinary and non-breaking spaces are removed before an invariant
    /// parse: "1 234,50" becomes "1234.50", which reads as 1234.50.
    /// </summary>
    private static bool TryParse(string text, out decimal value)
        => decimal.TryParse(text.Replace(',', '.').Replace(" ", string.Empty).Replace("\u00A0", string.Empty), NumberStyles.Number,
            CultureInfo.InvariantCulture, out value);
}
