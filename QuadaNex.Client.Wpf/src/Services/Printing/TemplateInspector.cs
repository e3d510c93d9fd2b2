/*
 * Checks a Word template's placeholders against the fields that one print document offers, and
 * collects issues that each carry a severity, the typed text, a location and a message. The path
 * overload copies the file into memory with shared read, write and delete access, so the file can
 * be read while another handle has it open. Paragraph checks report stray braces and pass each
 * well-formed placeholder to a per-field check. Row checks flag table rows that mix several
 * repeated lists. For unknown names, Suggest compares accent- and case-folded paths by edit
 * distance.
 */
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Office2010.Word;
using DocumentFormat.OpenXml.Office2010.Word.DrawingShape;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace QuadaNex.Client.Wpf.Services.Printing;

/// <summary>
/// Vérifie un modèle Word contre le document qu'il sert à imprimer : un champ mal écrit est
/// aujourd'hui imprimé tel quel (accolades comprises) sans le moindre signal, et un champ qui
/// appartient aux lignes du tableau est silencieusement vide hors d'une ligne.
/// </summary>
public static partial class TemplateInspector
{
    /// <summary>
    /// Matches "{{", an optional marker ?, ! or @, a dotted path of letters, digits and
    /// underscores, and an optional ":format", with spaces allowed around each part; "{{
    /// ?Bulletin.EstBrouillon }}" gives kind "?" and path "Bulletin.EstBrouillon".
    /// </summary>
    private static readonly Regex Placeholder = new(
        @"\{\{\s*(?<kind>[?!@]?)\s*(?<path>[\p{L}\p{N}_.]+)\s*(?::(?<format>[^{}]*?))?\s*\}\}",
        RegexOptions.CultureInvariant | RegexOptions.Compiled);
    /// <summary>
    /// Accepts a width alone or width x height, with a dot or comma decimal, such as "4", "5x2" or
    /// "4,5 x 2".
    /// </summary>
    private static readonly Regex ImageSize = new(
        @"^\d+([.,]\d+)?(\s*x\s*\d+([.,]\d+)?)?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <summary>
    /// The only format a condition accepts; it asks for the whole table row to be removed.
    /// </summary>
    private const string RowOption = "ligne";

    /// <summary>Lit le fichier sans verrou, puis inspecte : PrintingService écrit le fichier de
    /// travail le même instant, il ne faut pas dépendre que l'éditeur est fermé.</summary>
    public static IReadOnlyList<TemplateIssue> Inspect(string path, PrintDocumentInfo document)
    {
        byte[] bytes;
        // The bytes are copied out so the file handle is closed before any parsing starts.
        using (var source = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
        using (var memory = new MemoryStream())
        {
            source.CopyTo(memory);
            bytes = memory.ToArray();
        }
        return Inspect(bytes, document);
    }

    private static void InspectParagraph(Paragraph paragraph, string area, PrintDocumentInfo document, List<TemplateIssue> issues)
    {
        // Only text whose nearest paragraph is this one is joined, so nested paragraphs are not
        // counted twice; joining the runs lets a placeholder split across runs be seen whole.
        var text = string.Concat(paragraph.Descendants<Text>()
            .Where(t => t.Ancestors<Paragraph>().FirstOrDefault() == paragraph).Select(t => t.Text));
        if (!text.Contains("{{") && !text.Contains("}}")) return;

        var inRow = paragraph.Ancestors<TableRow>().Any();
        var location = Location(area, inRow, text);
        var matches = Placeholder.Matches(text);

        // Une accolade isolée : le remplaçant n'a pas trouvé de champ, la chaîne imprimée est le
        // texte saisi, accolades comprises.
        var masked = Placeholder.Replace(text, m => new string(' ', m.Length));
        // Valid placeholders are blanked with spaces of the same length, so offsets still match
        // the original text and each remaining "{{" is one malformed field; the search resumes two
        // characters later, so "{{{{" is reported twice.
        for (int open = masked.IndexOf("{{", StringComparison.Ordinal); open >= 0; open = masked.IndexOf("{{", open + 2, StringComparison.Ordinal))
            issues.Add(new TemplateIssue(TemplateIssueSeverity.Error, Excerpt(text, open), location,
                "Champ mal écrit : il sera imprimé tel quel. Un champ s'écrit entre doubles accolades, sans espace dans son nom : {{Salarie.Nom}}, {{Totaux.Brut:N2}}, {{?Bulletin.EstBrouillon}}."));
        // A stray "}}" is reported once per paragraph, and only when no "{{" remains; the excerpt
        // starts up to 20 characters before it to show what precedes it.
        if (!masked.Contains("{{") && masked.Contains("}}"))
            issues.Add(new TemplateIssue(TemplateIssueSeverity.Error,
                Excerpt(text, Math.Max(0, masked.IndexOf("}}", StringComparison.Ordinal) - 20)), location,
                "Accolades fermantes « }} » sans accolades ouvrantes : il manque « {{ » au début du champ."));

        foreach (Match match in matches) InspectPlaceholder(match, inRow, location, document, issues);
    }

    private static void InspectPlaceholder(Match match, bool inRow, string location, PrintDocumentInfo document, List<TemplateIssue> issues)
    {
        // The exact matched text becomes the issue's placeholder, so the user can search for it in
        // the template.
        var typed = match.Value;
        var kind = match.Groups["kind"].Value;
        var path = match.Groups["path"].Value;
        var format = match.Groups["format"].Success ? match.Groups["format"].Value.Trim() : null;
        var isCondition = kind == "?" || kind == "!";

        // A path that is not a field may be a group prefix: a condition on a group raises nothing,
        // printing a group is an error, and any other path is unknown.
        var field = document.Find(path);
        if (field is null)
        {
            if (document.Group(path) is { } group)
            {
                if (!isCondition) Add(TemplateIssueSeverity.Error,
                    $"« {group.Prefix} » est un groupe de champs, pas un champ : utilisez l'un de ses champs, par exemple {group.Fields[0].Placeholder}.");
            }
            else Add(TemplateIssueSeverity.Error, Unknown(path, document));
            return;
        }

        // Un champ des lignes hors d'une ligne : il restera vide.
        if (field.Repeated && !inRow)
        {
            // The list name is the path up to the first dot; for example, "Lignes.Montant" gives
            // "Lignes".
            var rows = field.Path[..field.Path.IndexOf('.')];
            Add(TemplateIssueSeverity.Error,
                $"« {field.Path} » est un champ de la liste « {rows} » : il ne se remplit que dans une ligne de tableau (la ligne est répétée pour chaque élément). Ici il restera vide.");
        }

        // Conditions stop here; their format is checked only against the row option, and an empty
        // format after the colon is ignored.
        if (isCondition)
        {
            if (format is { Length: > 0 } && !format.Equals(RowOption, StringComparison.OrdinalIgnoreCase))
                Add(TemplateIssueSeverity.Warning, "Une condition ne prend pas de format : seul « :ligne » (pour retirer toute la ligne du tableau) est reconnu.");
            else if (format is { Length: > 0 } && !inRow)
                Add(TemplateIssueSeverity.Warning, "« :ligne » n'a d'effet que dans une ligne de tableau : ici la condition retire seulement le paragraphe.");
            return;
        }

        // An "@" on a non-image field prints nothing; on an image, a size that fails ImageSize is
        // only a warning.
        if (kind == "@")
        {
            if (field.Kind != PrintFieldKind.Image)
                Add(TemplateIssueSeverity.Error, $"« {field.Path} » n'est pas une image : rien ne sera imprimé. Écrivez {field.Placeholder}.");
            else if (format is { Length: > 0 } && !ImageSize.IsMatch(format))
                Add(TemplateIssueSeverity.Warning, "Taille d'image non reconnue : indiquez la largeur et la hauteur en cm, par exemple :5x2 (ou seulement la largeur, :4).");
            return;
        }

        if (field.Kind == PrintFieldKind.Image)
        {
            Add(TemplateIssueSeverity.Warning, $"« {field.Path} » est une image : sans « @ » c'est le chemin du fichier qui s'imprime. Écrivez {field.Placeholder}.");
            return;
        }

        // These are heuristics: a number format containing d, M, y or / looks like a date, and a
        // date format starting with N, 0 or # looks like a number; other mismatches pass.
        if (format is { Length: > 0 })
        {
            if (field.Kind is PrintFieldKind.Amount or PrintFieldKind.Number
                && format.IndexOfAny(['d', 'M', 'y', '/']) >= 0)
                Add(TemplateIssueSeverity.Warning, $"« :{format} » est un format de date, « {field.Path} » est un nombre : utilisez par exemple :N2 (2 décimales) ou :0.## .");
            else if (field.Kind == PrintFieldKind.Date && (format.StartsWith('N') || format.StartsWith('0') || format.StartsWith('#')))
                Add(TemplateIssueSeverity.Warning, $"« :{format} » est un format de nombre, « {field.Path} » est une date : utilisez par exemple :dd/MM/yyyy .");
        }

        // Every issue from this placeholder carries its typed text and location.
        void Add(TemplateIssueSeverity severity, string message) =>
            issues.Add(new TemplateIssue(severity, typed, location, message));
    }

    private static void InspectRow(TableRow row, string area, PrintDocumentInfo document, List<TemplateIssue> issues)
    {
        // Only text whose nearest row is this one is joined, so rows of nested tables are judged
        // on their own.
        var text = string.Concat(row.Descendants<Text>().Where(t => t.Ancestors<TableRow>().FirstOrDefault() == row).Select(t => t.Text));
        if (!text.Contains("{{")) return;

        // Une ligne ne peut représenter qu'une liste répétée : elle est copiée pour chaque
        // élément d'une seule d'entre elles, les champs des autres restent vides.
        var repeated = Placeholder.Matches(text)
            .Select(m => document.Find(m.Groups["path"].Value))
            .Where(f => f is not null && f.Repeated)
            .Select(f => f!.Path[..f.Path.IndexOf('.')])
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        // List names are compared without case, and one list or none is fine; the message names
        // the first list found in the text as the one that is repeated.
        if (repeated.Count < 2) return;

        issues.Add(new TemplateIssue(TemplateIssueSeverity.Error, string.Join(" + ", repeated),
            Location(area, true, text),
            $"Cette ligne de tableau mélange les listes « {string.Join(" » et « ", repeated)} » : elle n'est répétée que pour « {repeated[0]} », les champs des autres resteront vides. Mettez chaque liste dans sa propre ligne."));
    }

    /// <summary>
    /// Adds at most one hint, tried in order: a close field of this document, then the same path in
    /// other catalog documents, then a pointer to the field list.
    /// </summary>
    private static string Unknown(string path, PrintDocumentInfo document)
    {
        var message = $"Champ inconnu du document « {document.Title} » : il restera vide.";
        if (Suggest(path, document) is { } similar) return message + $" Vouliez-vous écrire {similar.Placeholder} ?";

        // Bien écrit, mais du mauvais document.
        var elsewhere = PrintFieldCatalog.Documents
            .Where(d => d.Find(path) is not null)
            .Select(d => d.Title)
            .ToList();
        if (elsewhere.Count > 0)
            return message + $" Ce champ existe pour « {string.Join(" », « ", elsewhere)} », pas pour ce document.";

        return message + " La liste des champs disponibles est dans Paramétrage › Modèles d'impression.";
    }

    /// <summary>Le champ le plus proche d'une faute de frappe — casse et accents à part, soit un
    /// écart aussi faible d'un champ du document (le nom seul, si un seul champ le porte).</summary>
    internal static PrintField? Suggest(string path, PrintDocumentInfo document)
    {
        // Tries three things in order: an exact match after folding, then the nearest field by
        // edit distance within max(2, length/5), then a unique field with the same last segment; a
        // 12-character path allows 2 edits, a 20-character one allows 4.
        var folded = Fold(path);
        var candidates = document.Fields.ToList();
        var same = candidates.FirstOrDefault(f => Fold(f.Path) == folded);
        if (same is not null) return same;

        var best = candidates.Select(f => (Field: f, Distance: Distance(folded, Fold(f.Path)))).MinBy(x => x.Distance);
        if (best.Field is not null && best.Distance <= Math.Max(2, folded.Length / 5)) return best.Field;

        // On peut avoir oublié le préfixe de groupe (Nom au lieu de Salarie.Nom)
        var name = folded[(folded.LastIndexOf('.') + 1)..];
        // The name is the text after the last dot, or the whole path if it has no dot; "nom" finds
        // "salarie.nom" only if no other field also ends in "nom".
        var byName = candidates.Where(f => Fold(f.Path)[(Fold(f.Path).LastIndexOf('.') + 1)..] == name).ToList();
        return byName.Count == 1 ? byName[0] : null;
    }

    internal static string Fold(string text)
    {
        // On compare sans accents ni casse.
        var builder = new StringBuilder(text.Length);
        // FormD splits each accented letter into its base letter plus combining marks, which are
        // then dropped, so "Salarié" folds to "salarie".
        foreach (var c in text.Normalize(NormalizationForm.FormD))
            if (char.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark)
                builder.Append(char.ToLowerInvariant(c));
        return builder.ToString();
    }

    private static int Distance(string a, string b)
    {
        // Levenshtein distance kept in two rows: each cell takes the cheapest of an insertion, a
        // deletion or a substitution; "nom" against "non" gives 1.
        var previous = Enumerable.Range(0, b.Length + 1).ToArray();
        for (var i = 1; i <= a.Length; i++)
        {
            var current = new int[b.Length + 1];
            current[0] = i;
            for (var j = 1; j <= b.Length; j++)
                current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1),
                    previous[j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1));
            previous = current;
        }
        return previous[b.Length];
    }

    private static string Location(string area, bool inRow, string text)
    {
        var context = text.Trim();
        // Context longer than 70 characters is cut to 67 characters plus an ellipsis.
        if (context.Length > 70) context = context[..67] + "…";
        return $"{area}{(inRow ? ", tableau" : string.Empty)} : « {context} »";
    }

    private static string Excerpt(string text, int start)
    {
        // Runs to the next "}}", inclusive and capped at 60 characters; without one, takes up to
        // 40 characters, stopping at the end of the text.
        var end = text.IndexOf("}}", start, StringComparison.Ordinal);
        var length = end < 0 ? Math.Min(40, text.Length - start) : Math.Min(end + 2 - start, 60);
        return text[start..(start + length)].Trim();
    }
}

/// <summary>
/// Placeholder holds the text as typed, or for a row the joined list names; Location holds the area
/// and a trimmed context.
/// </summary>
public sealed record TemplateIssue(TemplateIssueSeverity Severity, string Placeholder, string Location, string Message)
{
    public bool IsError => Severity == TemplateIssueSeverity.Error;
}
