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
/// Modèle Word rempli → HTML simple : paragraphes (gras, italique, taille, couleur, alignement, espacements),
/// tableaux (largeurs, filets, fonds, lignes répétées), images, en-tête et pied de page, format de la page.
/// </summary>
internal static class HtmlRenderer
{
    private static readonly Regex Placeholder = new(
        @"\{\{\s*(?<kind>[?!@]?)\s*(?<path>[\p{L}\p{N}_.]+)\s*(?::(?<format>[^{}]*?))?\s*\}\}",
        RegexOptions.CultureInvariant | RegexOptions.Compiled);

    private static readonly Regex ImageSize = new(
        @"^(?<w>\d+([.,]\d+)?)(\s*x\s*(?<h>\d+([.,]\d+)?))?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    private const double TwipsPerMm = 1440 / 25.4;

    public static HtmlReport Render(byte[] template, IDictionary<string, object?> data, string title)
    {
        using var stream = new MemoryStream(template, writable: false);
        using var document = WordprocessingDocument.Open(stream, false);
        var main = document.MainDocumentPart ?? throw new InvalidDataException("Le modèle n'a pas de document principal.");
        var body = main.Document?.Body ?? throw new InvalidDataException("Le modèle est vide.");
        var section = body.Elements<SectionProperties>().LastOrDefault();
        var layout = Layout(section);

        var html = new StringBuilder();
        html.Append("<!DOCTYPE html><html lang=\"fr\"><head><meta charset=\"utf-8\"><title>")
            .Append(Encode(title)).Append("</title><style>")
            .Append(CultureInfo.InvariantCulture, $"@page{{size:{layout.Width:0.#}mm {layout.Height:0.#}mm;}}")
            .Append(CultureInfo.InvariantCulture,
                $"@media screen{{body{{width:{layout.Width - layout.Left - layout.Right:0.#}mm;margin:10mm auto;padding:0 5mm;}}}}")
            .Append("body{font-family:").Append(DefaultFont(main)).Append(",sans-serif;font-size:")
            .Append(DefaultSize(main).ToString(CultureInfo.InvariantCulture)).Append("pt;}")
            .Append("p{margin:0;}table{border-collapse:collapse;}td{vertical-align:top;padding:1pt 4pt;}")
            .Append("header{margin-bottom:6mm;}footer{margin-top:8mm;}")
            .Append("</style></head><body>");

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
        return new HtmlReport(html.ToString(), layout);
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
        // Le texte des morceaux (runs), avec la mise en forme de chacun : un champ peut être coupé entre plusieurs.
        var pieces = new List<(string Text, RunProperties? Format, string? Raw)>();
        foreach (var run in paragraph.Descendants<Run>().Where(r => r.Ancestors<Paragraph>().FirstOrDefault() == paragraph))
        {
            foreach (var child in run.ChildElements)
            {
                switch (child)
                {
                    case Text text: pieces.Add((text.Text, run.RunProperties, null)); break;
                    case TabChar: pieces.Add(("\t", run.RunProperties, null)); break;
                    case Break or CarriageReturn: pieces.Add(("\n", run.RunProperties, null)); break;
                    case Drawing drawing when DrawingHtml(drawing, part) is { } image: pieces.Add(("", run.RunProperties, image)); break;
                }
            }
        }

        var joined = string.Concat(pieces.Select(p => p.Text));
        var replacements = new List<(int Start, int End, string Html)>();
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

        var properties = paragraph.ParagraphProperties;
        html.Append("<p style=\"").Append(ParagraphStyle(properties)).Append("\">");
        var position = 0;
        var written = false;
        foreach (var (text, format, raw) in pieces)
        {
            if (raw is not null)
            {
                html.Append(raw);
                written = true;
                continue;
            }
            var end = position + text.Length;
            var output = new StringBuilder();
            for (var at = position; at < end;)
            {
                var hit = replacements.FirstOrDefault(r => r.Start <= at && at < r.End);
                if (hit.End > 0)
                {
                    if (at == hit.Start) output.Append(hit.Html);
                    at = Math.Min(hit.End, end);
                    continue;
                }
                var next = replacements.Where(r => r.Start > at).Select(r => r.Start).DefaultIfEmpty(end).Min();
                var stop = Math.Min(next, end);
                output.Append(Encode(joined[at..stop]));
                at = stop;
            }
            position = end;
            if (output.Length == 0) continue;
            var style = RunStyle(format);
            if (style.Length > 0) html.Append("<span style=\"").Append(style).Append("\">").Append(output).Append("</span>");
            else html.Append(output);
            written = true;
        }
        // Un paragraphe vide garde sa hauteur de ligne, comme dans Word.
        if (!written) html.Append("&nbsp;");
        html.Append("</p>");
    }

    private static string ParagraphStyle(ParagraphProperties? properties)
    {
        var style = new StringBuilder();
        switch (properties?.Justification?.Val?.Value)
        {
            case var j when j == JustificationValues.Center: style.Append("text-align:center;"); break;
            case var j when j == JustificationValues.Right || j == JustificationValues.End: style.Append("text-align:right;"); break;
            case var j when j == JustificationValues.Both: style.Append("text-align:justify;"); break;
        }
        if (properties?.SpacingBetweenLines is { } spacing)
        {
            if (Twips(spacing.Before?.Value) is { } before) style.Append(CultureInfo.InvariantCulture, $"margin-top:{before / 20:0.#}pt;");
            if (Twips(spacing.After?.Value) is { } after) style.Append(CultureInfo.InvariantCulture, $"margin-bottom:{after / 20:0.#}pt;");
            if (Twips(spacing.Line?.Value) is { } line)
            {
                if (spacing.LineRule?.Value == LineSpacingRuleValues.Exact || spacing.LineRule?.Value == LineSpacingRuleValues.AtLeast)
                    style.Append(CultureInfo.InvariantCulture, $"line-height:{line / 20:0.#}pt;");
                else
                    style.Append(CultureInfo.InvariantCulture, $"line-height:{line / 240:0.##};");
            }
        }
        if (properties?.Indentation is { } indentation && Twips(indentation.Left?.Value ?? indentation.Start?.Value) is { } left)
            style.Append(CultureInfo.InvariantCulture, $"margin-left:{left / 20:0.#}pt;");
        return style.ToString();
    }

    private static string RunStyle(RunProperties? format)
    {
        if (format is null) return string.Empty;
        var style = new StringBuilder();
        if (On(format.Bold)) style.Append("font-weight:bold;");
        if (On(format.Italic)) style.Append("font-style:italic;");
        if (format.Underline?.Val?.Value is { } underline && underline != UnderlineValues.None) style.Append("text-decoration:underline;");
        if (Twips(format.FontSize?.Val?.Value) is { } halfPoints) style.Append(CultureInfo.InvariantCulture, $"font-size:{halfPoints / 2:0.#}pt;");
        if (format.Color?.Val?.Value is { } color && color != "auto") style.Append("color:#").Append(color).Append(';');
        if (format.RunFonts?.Ascii?.Value is { } font) style.Append("font-family:'").Append(Encode(font)).Append("';");
        return style.ToString();

        static bool On(OnOffType? flag) => flag is not null && (flag.Val is null || flag.Val.Value);
    }

    // ---- Tableaux ----

    private static void TableHtml(Table table, OpenXmlPart part, Context context, StringBuilder html)
    {
        var properties = table.GetFirstChild<TableProperties>();
        var borders = properties?.TableBorders;
        var style = new StringBuilder();
        style.Append(Width(properties?.TableWidth?.Type?.Value, properties?.TableWidth?.Width?.Value));
        if (properties?.TableJustification?.Val?.Value == TableRowAlignmentValues.Right) style.Append("margin-left:auto;");
        else if (properties?.TableJustification?.Val?.Value == TableRowAlignmentValues.Center) style.Append("margin-left:auto;margin-right:auto;");
        if (properties?.TableLayout?.Type?.Value == TableLayoutValues.Fixed) style.Append("table-layout:fixed;");
        style.Append(Border("top", borders?.TopBorder)).Append(Border("bottom", borders?.BottomBorder))
            .Append(Border("left", borders?.LeftBorder)).Append(Border("right", borders?.RightBorder));
        html.Append("<table style=\"").Append(style).Append("\">");

        var firstRow = true;
        foreach (var row in table.Elements<TableRow>())
        {
            // Une ligne qui cite une liste (valeur énumérable des données) est répétée pour chaque élément.
            var list = RowList(row, context);
            if (list is null)
            {
                RowHtml(row, part, context, borders, ref firstRow, html);
                continue;
            }

            var (name, items) = list.Value;
            foreach (var item in items)
            {
                var (previousName, previousItem) = (context.ListName, context.Item);
                (context.ListName, context.Item) = (name, item);
                RowHtml(row, part, context, borders, ref firstRow, html);
                (context.ListName, context.Item) = (previousName, previousItem);
            }
        }
        html.Append("</table>");
    }

    private static void RowHtml(TableRow row, OpenXmlPart part, Context context, TableBorders? borders, ref bool firstRow, StringBuilder html)
    {
        var cells = new StringBuilder();
        var skip = context.SkipRow;
        context.SkipRow = false;
        var firstCell = true;
        foreach (var cell in row.Elements<TableCell>())
        {
            var properties = cell.TableCellProperties;
            var style = new StringBuilder();
            style.Append(Width(properties?.TableCellWidth?.Type?.Value, properties?.TableCellWidth?.Width?.Value));
            if (!firstRow) style.Append(Border("top", borders?.InsideHorizontalBorder));
            if (!firstCell) style.Append(Border("left", borders?.InsideVerticalBorder));
            if (properties?.TableCellBorders is { } own)
                style.Append(Border("top", own.TopBorder)).Append(Border("bottom", own.BottomBorder))
                    .Append(Border("left", own.LeftBorder)).Append(Border("right", own.RightBorder));
            if (properties?.Shading?.Fill?.Value is { } fill && fill != "auto") style.Append("background-color:#").Append(fill).Append(';');
            var span = properties?.GridSpan?.Val?.Value ?? 1;
            cells.Append("<td").Append(span > 1 ? $" colspan=\"{span}\"" : string.Empty)
                .Append(" style=\"").Append(style).Append("\">");
            Blocks(cell.ChildElements, part, context, cells);
            cells.Append("</td>");
            firstCell = false;
        }
        if (!context.SkipRow)
        {
            html.Append("<tr>").Append(cells).Append("</tr>");
            firstRow = false;
        }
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

    private static string Border(string side, BorderType? border)
    {
        if (border?.Val?.Value is not { } kind) return string.Empty;
        if (kind == BorderValues.None || kind == BorderValues.Nil) return $"border-{side}:none;";
        var width = Math.Max(0.5, (border.Size?.Value ?? 4) / 8.0);
        var color = border.Color?.Value is { } c && c != "auto" ? "#" + c : "#000";
        var line = kind == BorderValues.Double ? "double" : kind == BorderValues.Dotted ? "dotted" : kind == BorderValues.Dashed ? "dashed" : "solid";
        return string.Create(CultureInfo.InvariantCulture, $"border-{side}:{width:0.##}pt {line} {color};");
    }

    private static string Width(TableWidthUnitValues? type, string? value)
    {
        if (type is null || value is null || type == TableWidthUnitValues.Auto || type == TableWidthUnitValues.Nil) return string.Empty;
        if (type == TableWidthUnitValues.Pct)
        {
            // « 50% » ou cinquantièmes de pour cent (5000 = 100 %).
            var percent = value.EndsWith('%') ? Number(value.TrimEnd('%')) : Number(value) / 50;
            return percent is > 0 ? string.Create(CultureInfo.InvariantCulture, $"width:{percent:0.##}%;") : string.Empty;
        }
        return Number(value) is > 0 and var twips ? string.Create(CultureInfo.InvariantCulture, $"width:{twips / 20:0.#}pt;") : string.Empty;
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

    // ---- Mise en page ----

    private static PageLayout Layout(SectionProperties? section)
    {
        var size = section?.GetFirstChild<PageSize>();
        var margin = section?.GetFirstChild<PageMargin>();
        var a4 = PageLayout.A4;
        return new PageLayout(
            Mm(size?.Width?.Value) ?? a4.Width,
            Mm(size?.Height?.Value) ?? a4.Height,
            Mm(margin?.Top?.Value is { } top ? (uint)Math.Abs(top) : null) ?? a4.Top,
            Mm(margin?.Bottom?.Value is { } bottom ? (uint)Math.Abs(bottom) : null) ?? a4.Bottom,
            Mm(margin?.Left?.Value) ?? a4.Left,
            Mm(margin?.Right?.Value) ?? a4.Right);

        static double? Mm(uint? twips) => twips is { } value ? Math.Round(value / TwipsPerMm, 1) : null;
    }

    private static string DefaultFont(MainDocumentPart main) =>
        main.StyleDefinitionsPart?.Styles?.DocDefaults?.RunPropertiesDefault?.RunPropertiesBaseStyle?.RunFonts?.Ascii?.Value is { } font
            ? "'" + Encode(font) + "'"
            : "Calibri,Arial";

    private static double DefaultSize(MainDocumentPart main) =>
        Twips(main.StyleDefinitionsPart?.Styles?.DocDefaults?.RunPropertiesDefault?.RunPropertiesBaseStyle?.FontSize?.Val?.Value) is { } halfPoints
            ? halfPoints / 2
            : 11;

    /// <summary>Une mesure OpenXML écrite en texte (vingtièmes de point, demi-points…).</summary>
    private static double? Twips(string? value) => Number(value);

    private static double? Number(string? value) =>
        double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : null;

    private static string Encode(string text) =>
        WebUtility.HtmlEncode(text).Replace("\n", "<br>").Replace("\t", "&emsp;");
}
