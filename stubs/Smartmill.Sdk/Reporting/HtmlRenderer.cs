// Stand-in du SDK de l'éditeur (Smartmill.Sdk) : seuls les membres que le client appelle.
using System.Collections;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Smartmill.Sdk.Reporting.Html;
using A = DocumentFormat.OpenXml.Drawing;
using Wp = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace Smartmill.Sdk.Reporting;

/// <summary>
/// Modèle Word rempli → HTML simple, sans mise en forme : paragraphes, tableaux (lignes répétées), images,
/// en-tête et pied de page ; la page est toujours au format A4.
/// </summary>
internal static class HtmlRenderer
{
    private static readonly Regex Placeholder = new(
        @"\{\{\s*(?<kind>[?!@]?)\s*(?<path>[\p{L}\p{N}_.]+)\s*(?::(?<format>[^{}]*?))?\s*\}\}",
        RegexOptions.CultureInvariant | RegexOptions.Compiled);

    private static readonly Regex ImageSize = new(
        @"^(?<w>\d+([.,]\d+)?)(\s*x\s*(?<h>\d+([.,]\d+)?))?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    public static HtmlReport Render(byte[] template, IDictionary<string, object?> data, string title)
    {
        using var stream = new MemoryStream(template, writable: false);
        using var document = WordprocessingDocument.Open(stream, false);
        var main = document.MainDocumentPart ?? throw new InvalidDataException("Le modèle n'a pas de document principal.");
        var body = main.Document?.Body ?? throw new InvalidDataException("Le modèle est vide.");
        var section = body.Elements<SectionProperties>().LastOrDefault();

        var html = new StringBuilder();
        html.Append("<!DOCTYPE html><html lang=\"fr\"><head><meta charset=\"utf-8\"><title>")
            .Append(Encode(title)).Append("</title><style>@page{size:A4;}</style></head><body>");

        var context = new Context(data);
        if (section?.Elements<HeaderReference>().FirstOrDefault(r => r.Type is null || r.Type.Value == HeaderFooterValues.Default) is { Id.Value: { } headerId }
            && main.GetPartById(headerId) is HeaderPart { Header: { } header })
        {
            html.Append("<header>");
            Blocks(header.ChildElements, header.HeaderPart!, context, html);
            html.Append("</header>");
        }
        Blocks(body.ChildElements, main, context, html);
        if (section?.Elements<FooterReference>().FirstOrDefault(r => r.Type is null || r.Type.Value == HeaderFooterValues.Default) is { Id.Value: { } footerId }
            && main.GetPartById(footerId) is FooterPart { Footer: { } footer })
        {
            html.Append("<footer>");
            Blocks(footer.ChildElements, footer.FooterPart!, context, html);
            html.Append("</footer>");
        }
        html.Append("</body></html>");
        return new HtmlReport(html.ToString(), PageLayout.A4);
    }

    /// <summary>Les données, et l'élément de liste de la ligne de tableau en cours de répétition.</summary>
    private sealed class Context(IDictionary<string, object?> data)
    {
        public IDictionary<string, object?> Data { get; } = data;
        public string? ListName { get; set; }
        public object? Item { get; set; }
        /// <summary>Une condition « :ligne » fausse a retiré la ligne de tableau en cours.</summary>
        public bool SkipRow { get; set; }
    }

    private static void Blocks(IEnumerable<OpenXmlElement> elements, OpenXmlPart part, Context context, StringBuilder html)
    {
        foreach (var element in elements)
        {
            switch (element)
            {
                case Paragraph paragraph:
                    ParagraphHtml(paragraph, part, context, html);
                    break;
                case Table table:
                    TableHtml(table, part, context, html);
                    break;
                case SdtBlock { SdtContentBlock: { } content }:
                    Blocks(content.ChildElements, part, context, html);
                    break;
            }
        }
    }

    // ---- Paragraphes ----

    private static void ParagraphHtml(Paragraph paragraph, OpenXmlPart part, Context context, StringBuilder html)
    {
        // Le texte de tous les morceaux (runs) : un champ peut être coupé entre plusieurs. Une image y est un remplacement vide.
        var builder = new StringBuilder();
        var replacements = new List<(int Start, int End, string Html)>();
        foreach (var run in paragraph.Descendants<Run>().Where(r => r.Ancestors<Paragraph>().FirstOrDefault() == paragraph))
        {
            foreach (var child in run.ChildElements)
            {
                switch (child)
                {
                    case Text text: builder.Append(text.Text); break;
                    case TabChar: builder.Append('\t'); break;
                    case Break or CarriageReturn: builder.Append('\n'); break;
                    case Drawing drawing when DrawingHtml(drawing, part) is { } image: replacements.Add((builder.Length, builder.Length, image)); break;
                }
            }
        }

        var joined = builder.ToString();
        foreach (Match match in Placeholder.Matches(joined))
        {
            var kind = match.Groups["kind"].Value;
            var path = match.Groups["path"].Value;
            var format = match.Groups["format"].Success ? match.Groups["format"].Value.Trim() : null;
            if (kind is "?" or "!")
            {
                if (Truthy(Resolve(path, context)) != (kind == "?"))
                {
                    // Condition fausse : le paragraphe disparaît, ou toute la ligne de tableau avec « :ligne ».
                    if (string.Equals(format, "ligne", StringComparison.OrdinalIgnoreCase) && paragraph.Ancestors<TableRow>().Any())
                        context.SkipRow = true;
                    return;
                }
                replacements.Add((match.Index, match.Index + match.Length, string.Empty));
            }
            else if (kind == "@")
                replacements.Add((match.Index, match.Index + match.Length, ImageHtml(Resolve(path, context), format)));
            else
                replacements.Add((match.Index, match.Index + match.Length, Encode(Format(Resolve(path, context), format))));
        }

        html.Append("<p>");
        var written = html.Length;
        var position = 0;
        foreach (var (start, end, value) in replacements.OrderBy(r => r.Start))
        {
            html.Append(Encode(joined[position..Math.Max(position, start)])).Append(value);
            position = Math.Max(position, end);
        }
        html.Append(Encode(joined[position..]));
        // Un paragraphe vide garde sa hauteur de ligne, comme dans Word.
        if (html.Length == written) html.Append("&nbsp;");
        html.Append("</p>");
    }

    // ---- Tableaux ----

    private static void TableHtml(Table table, OpenXmlPart part, Context context, StringBuilder html)
    {
        html.Append("<table>");
        foreach (var row in table.Elements<TableRow>())
        {
            // Une ligne qui cite une liste (valeur énumérable des données) est répétée pour chaque élément.
            var list = RowList(row, context);
            if (list is null)
            {
                RowHtml(row, part, context, html);
                continue;
            }

            var (name, items) = list.Value;
            foreach (var item in items)
            {
                var (previousName, previousItem) = (context.ListName, context.Item);
                (context.ListName, context.Item) = (name, item);
                RowHtml(row, part, context, html);
                (context.ListName, context.Item) = (previousName, previousItem);
            }
        }
        html.Append("</table>");
    }

    private static void RowHtml(TableRow row, OpenXmlPart part, Context context, StringBuilder html)
    {
        var cells = new StringBuilder();
        var skip = context.SkipRow;
        context.SkipRow = false;
        foreach (var cell in row.Elements<TableCell>())
        {
            var span = cell.TableCellProperties?.GridSpan?.Val?.Value ?? 1;
            cells.Append(span > 1 ? $"<td colspan=\"{span}\">" : "<td>");
            Blocks(cell.ChildElements, part, context, cells);
            cells.Append("</td>");
        }
        if (!context.SkipRow)
            html.Append("<tr>").Append(cells).Append("</tr>");
        context.SkipRow = skip;
    }

    /// <summary>La première liste que la ligne cite, hors de la liste déjà répétée ; null si aucune.</summary>
    private static (string Name, IEnumerable Items)? RowList(TableRow row, Context context)
    {
        var text = string.Concat(row.Descendants<Text>().Where(t => t.Ancestors<TableRow>().FirstOrDefault() == row).Select(t => t.Text));
        foreach (Match match in Placeholder.Matches(text))
        {
            var path = match.Groups["path"].Value;
            var dot = path.IndexOf('.');
            if (dot <= 0) continue;
            var name = path[..dot];
            if (string.Equals(name, context.ListName, StringComparison.OrdinalIgnoreCase)) continue;
            if (Member(context.Data, name) is IEnumerable items and not string and not IDictionary
                && !IsDictionary(items))
                return (name, items);
        }
        return null;
    }

    // ---- Images ----

    private static string? DrawingHtml(Drawing drawing, OpenXmlPart part)
    {
        var blip = drawing.Descendants<A.Blip>().FirstOrDefault();
        if (blip?.Embed?.Value is not { } id || part.GetPartById(id) is not ImagePart image) return null;
        using var stream = image.GetStream();
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        var extent = drawing.Descendants<Wp.Extent>().FirstOrDefault();
        // Les tailles des dessins sont en EMU : 360 000 par centimètre.
        var size = extent is { Cx.Value: var cx, Cy.Value: var cy }
            ? string.Create(CultureInfo.InvariantCulture, $"width:{cx / 360000.0:0.##}cm;height:{cy / 360000.0:0.##}cm;")
            : string.Empty;
        return $"<img style=\"{size}\" src=\"data:{image.ContentType};base64,{Convert.ToBase64String(memory.ToArray())}\">";
    }

    /// <summary><c>{{@Chemin:5x2}}</c> : la valeur est le chemin d'un fichier image (ou ses octets) ; la taille est en cm.</summary>
    private static string ImageHtml(object? value, string? format)
    {
        byte[] bytes;
        string type;
        switch (value)
        {
            case byte[] raw when raw.Length > 0:
                (bytes, type) = (raw, "image/png");
                break;
            case string path when !string.IsNullOrWhiteSpace(path) && File.Exists(path):
                bytes = File.ReadAllBytes(path);
                type = Path.GetExtension(path).ToLowerInvariant() switch
                {
                    ".jpg" or ".jpeg" => "image/jpeg",
                    ".gif" => "image/gif",
                    ".bmp" => "image/bmp",
                    ".svg" => "image/svg+xml",
                    _ => "image/png",
                };
                break;
            default:
                return string.Empty;
        }
        var size = string.Empty;
        if (format is not null && ImageSize.Match(format.Trim()) is { Success: true } match)
        {
            size = $"width:{match.Groups["w"].Value.Replace(',', '.')}cm;";
            if (match.Groups["h"].Success) size += $"height:{match.Groups["h"].Value.Replace(',', '.')}cm;";
        }
        return $"<img style=\"{size}\" src=\"data:{type};base64,{Convert.ToBase64String(bytes)}\">";
    }

    // ---- Valeurs ----

    /// <summary>Dans une ligne répétée, « Liste.Champ » se lit sur l'élément ; sinon tout chemin part des données.</summary>
    private static object? Resolve(string path, Context context)
    {
        var segments = path.Split('.');
        object? value;
        if (context.ListName is not null && segments.Length > 1
            && string.Equals(segments[0], context.ListName, StringComparison.OrdinalIgnoreCase))
            value = context.Item;
        else
            value = Member(context.Data, segments[0]);
        for (var i = 1; i < segments.Length && value is not null; i++)
            value = Member(value, segments[i]);
        return value;
    }

    private static object? Member(object? owner, string name)
    {
        switch (owner)
        {
            case null:
                return null;
            case IDictionary<string, object?> generic:
                if (generic.TryGetValue(name, out var found)) return found;
                return generic.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
            case IReadOnlyDictionary<string, object?> readOnly:
                if (readOnly.TryGetValue(name, out var read)) return read;
                return readOnly.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
            case IDictionary plain:
                foreach (DictionaryEntry entry in plain)
                    if (string.Equals(entry.Key as string, name, StringComparison.OrdinalIgnoreCase)) return entry.Value;
                return null;
            case string or IEnumerable:
                return null;
            default:
                return owner.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)?.GetValue(owner);
        }
    }

    private static bool IsDictionary(object value) =>
        value is IDictionary<string, object?> or IReadOnlyDictionary<string, object?>;

    private static bool Truthy(object? value) => value switch
    {
        null => false,
        bool flag => flag,
        string text => !string.IsNullOrWhiteSpace(text),
        byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal =>
            Convert.ToDecimal(value, CultureInfo.InvariantCulture) != 0,
        IEnumerable items => items.Cast<object?>().Any(),
        _ => true,
    };

    private static string Format(object? value, string? format)
    {
        var culture = CultureInfo.CurrentCulture;
        format = string.IsNullOrEmpty(format) ? null : format;
        return value switch
        {
            null => string.Empty,
            string text => text,
            bool flag => flag ? "Oui" : "Non",
            DateTime date => date.ToString(format ?? (date.TimeOfDay == TimeSpan.Zero ? "d" : "g"), culture),
            DateTimeOffset date => date.ToString(format ?? "g", culture),
            DateOnly date => date.ToString(format ?? "d", culture),
            IFormattable formattable => formattable.ToString(format, culture),
            _ => value.ToString() ?? string.Empty,
        };
    }

    private static string Encode(string text) =>
        WebUtility.HtmlEncode(text).Replace("\n", "<br>").Replace("\t", "&emsp;");
}
