// Stand-in du SDK de l'éditeur (Smartmill.Sdk) : seuls les membres que le client appelle.
using System.IO.Compression;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Smartmill.Sdk.Reporting.Templates;

/// <summary>Un morceau de texte mis en forme ; une chaîne s'y convertit (texte normal, 10 pt).</summary>
public sealed record TemplateText(string Text, bool Bold = false, int Size = TemplateText.DefaultSize, bool Italic = false,
    string? Color = null)
{
    public const int DefaultSize = 10;

    public static implicit operator TemplateText(string text) => new(text);
}

/// <summary>Une colonne de texte libre (<see cref="TemplateDocumentBuilder.Columns"/>) : sa largeur en %
/// de la page, encadrée ou non, et ses lignes (une ligne = un paragraphe).</summary>
public sealed class TemplateColumn
{
    public TemplateColumn(int widthPercent, bool boxed, params TemplateText[] lines)
    {
        WidthPercent = widthPercent;
        Boxed = boxed;
        Lines = lines;
    }

    public int WidthPercent { get; }

    public bool Boxed { get; }

    public IReadOnlyList<TemplateText> Lines { get; }
}

/// <summary>Une colonne de tableau répété : son en-tête, le champ de la ligne (<c>{{Liste.Champ:format}}</c>),
/// sa largeur en % et son alignement.</summary>
public sealed record TemplateTableColumn(string Header, string Placeholder, int WidthPercent, bool AlignRight = false);

/// <summary>Une ligne du bloc de totaux : libellé et valeur.</summary>
public sealed record TemplateTotal(TemplateText Label, TemplateText Value);

/// <summary>
/// Écrit un modèle Word (.docx) à champs <c>{{…}}</c>, bloc par bloc : titre, colonnes, paragraphes, tableau dont
/// la ligne est répétée pour chaque élément de la liste, totaux, pied de page. Chaque appel rend le constructeur.
/// </summary>
public sealed class TemplateDocumentBuilder
{
    private const string HeaderFill = "D9E2F3";
    private const string LineColor = "808080";
    private const string BoxColor = "A6A6A6";
    private const int A4Width = 11906, A4Height = 16838, Margin = 1134; // vingtièmes de point : A4, marges de 2 cm

    private readonly List<OpenXmlElement> _blocks = [];
    private TemplateText[] _footer = [];

    /// <summary>Le titre du document, en 16 pt.</summary>
    public TemplateDocumentBuilder Title(string text, string colorHex, bool bold)
    {
        _blocks.Add(new Paragraph(Spacing(0), Run(new TemplateText(text, bold, 16, false, colorHex))));
        return this;
    }

    /// <summary>Un espace vertical de <paramref name="points"/> points.</summary>
    public TemplateDocumentBuilder Space(int points)
    {
        _blocks.Add(new Paragraph(new ParagraphProperties(new SpacingBetweenLines
        {
            Before = "0",
            After = (points * 20).ToString(),
            Line = "20",
            LineRule = LineSpacingRuleValues.Exact,
        })));
        return this;
    }

    /// <summary>Des colonnes de texte côte à côte, sans filet (sauf les colonnes encadrées).</summary>
    public TemplateDocumentBuilder Columns(params TemplateColumn[] columns)
    {
        var table = NewTable(5000, JustificationValues.Left, Borders(BorderValues.None, BorderValues.None, LineColor),
            columns.Select(c => c.WidthPercent));
        var row = new TableRow();
        foreach (var column in columns)
        {
            var cell = Cell(column.WidthPercent, column.Boxed
                ? new TableCellBorders(Edge<TopBorder>(BoxColor), Edge<LeftBorder>(BoxColor), Edge<BottomBorder>(BoxColor), Edge<RightBorder>(BoxColor))
                : null);
            var lines = column.Lines.Count == 0 ? [new TemplateText(string.Empty)] : column.Lines;
            foreach (var line in lines)
                cell.Append(new Paragraph(Spacing(0), Run(line)));
            row.Append(cell);
        }
        table.Append(row);
        _blocks.Add(table);
        return this;
    }

    /// <summary>Un paragraphe suivi de <paramref name="spaceAfter"/> points.</summary>
    public TemplateDocumentBuilder Paragraph(TemplateText text, int spaceAfter)
    {
        _blocks.Add(new Paragraph(Spacing(spaceAfter), Run(text)));
        return this;
    }

    /// <summary>Le tableau des lignes, avec un filet entre chaque ligne.</summary>
    public TemplateDocumentBuilder Table(params TemplateTableColumn[] columns) => AddTable(columns, rowLines: true);

    /// <summary>Le tableau des lignes, sans filet horizontal entre les lignes.</summary>
    public TemplateDocumentBuilder TableWithoutRowLines(params TemplateTableColumn[] columns) => AddTable(columns, rowLines: false);

    /// <summary>Le bloc des totaux, aligné à droite sur <paramref name="widthPercent"/> % de la page.</summary>
    public TemplateDocumentBuilder Totals(int widthPercent, params TemplateTotal[] totals)
    {
        var table = NewTable(widthPercent * 50, JustificationValues.Right, Borders(BorderValues.Single, BorderValues.Single, LineColor),
            [60, 40]);
        foreach (var total in totals)
            table.Append(new TableRow(
                Cell(60, null, new Paragraph(Spacing(0), Run(total.Label))),
                Cell(40, null, new Paragraph(Spacing(0, JustificationValues.Right), Run(total.Value)))));
        _blocks.Add(table);
        return this;
    }

    /// <summary>Le pied de page, une ligne centrée par texte.</summary>
    public TemplateDocumentBuilder Footer(params TemplateText[] lines)
    {
        _footer = lines;
        return this;
    }

    /// <summary>Écrit le modèle dans <paramref name="path"/> (créé ou remplacé).</summary>
    public void Save(string path) => File.WriteAllBytes(path, ToArray());

    /// <summary>Le modèle .docx. Les mêmes appels donnent les mêmes octets (les dates du zip sont fixées).</summary>
    public byte[] ToArray()
    {
        using var stream = new MemoryStream();
        using (var document = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
        {
            // Identifiants de relation fixes (le SDK OpenXML les tire au hasard sinon).
            var main = document.AddNewPart<MainDocumentPart>("application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml", "rIdMain");
            var styles = main.AddNewPart<StyleDefinitionsPart>("rIdStyles");
            styles.Styles = new Styles(new DocDefaults(
                new RunPropertiesDefault(new RunPropertiesBaseStyle(
                    new RunFonts { Ascii = "Arial", HighAnsi = "Arial", ComplexScript = "Arial" },
                    new FontSize { Val = (TemplateText.DefaultSize * 2).ToString() })),
                new ParagraphPropertiesDefault(new ParagraphPropertiesBaseStyle(new SpacingBetweenLines { After = "0" }))));

            var section = new SectionProperties();
            if (_footer.Length > 0)
            {
                var footer = main.AddNewPart<FooterPart>("rIdFooter");
                footer.Footer = new Footer(_footer.Select(line => new Paragraph(Spacing(0, JustificationValues.Center), Run(line))));
                section.Append(new FooterReference { Type = HeaderFooterValues.Default, Id = main.GetIdOfPart(footer) });
            }
            section.Append(
                new PageSize { Width = A4Width, Height = A4Height },
                new PageMargin { Top = Margin, Bottom = Margin, Left = Margin, Right = Margin, Header = 567, Footer = 567, Gutter = 0 });

            var body = new Body(_blocks.Select(b => b.CloneNode(true)));
            body.Append(section);
            main.Document = new Document(body);
        }

        // Dates fixes dans le zip : un modèle standard réécrit à l'identique garde les mêmes octets.
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Update, leaveOpen: true))
            foreach (var entry in zip.Entries)
                entry.LastWriteTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
        return stream.ToArray();
    }

    private TemplateDocumentBuilder AddTable(TemplateTableColumn[] columns, bool rowLines)
    {
        var table = NewTable(5000, JustificationValues.Left,
            Borders(BorderValues.Single, rowLines ? BorderValues.Single : BorderValues.None, LineColor),
            columns.Select(c => c.WidthPercent));

        // En-tête répété sur chaque page, souligné même sans filet entre les lignes.
        var header = new TableRow(new TableRowProperties(new TableHeader()));
        foreach (var column in columns)
        {
            var cell = Cell(column.WidthPercent, new TableCellBorders(Edge<BottomBorder>(LineColor)));
            cell.TableCellProperties!.Append(new Shading { Val = ShadingPatternValues.Clear, Color = "auto", Fill = HeaderFill });
            cell.Append(new Paragraph(Spacing(0, Align(column)), Run(new TemplateText(column.Header, true))));
            header.Append(cell);
        }

        // La ligne modèle : elle est répétée pour chaque élément de la liste.
        var row = new TableRow();
        foreach (var column in columns)
            row.Append(Cell(column.WidthPercent, null, new Paragraph(Spacing(0, Align(column)), Run(column.Placeholder))));

        table.Append(header, row);
        _blocks.Add(table);
        return this;
    }

    private static JustificationValues Align(TemplateTableColumn column) =>
        column.AlignRight ? JustificationValues.Right : JustificationValues.Left;

    private static Table NewTable(int widthFiftieths, JustificationValues justification, TableBorders borders, IEnumerable<int> percents)
    {
        var grid = new TableGrid(percents.Select(p => new GridColumn { Width = ((A4Width - 2 * Margin) * widthFiftieths / 5000 * p / 100).ToString() }));
        return new Table(
            new TableProperties(
                new TableWidth { Width = widthFiftieths.ToString(), Type = TableWidthUnitValues.Pct },
                new TableJustification { Val = justification == JustificationValues.Right ? TableRowAlignmentValues.Right : TableRowAlignmentValues.Left },
                borders,
                new TableLayout { Type = TableLayoutValues.Fixed },
                new TableCellMarginDefault(
                    new TopMargin { Width = "20", Type = TableWidthUnitValues.Dxa },
                    new TableCellLeftMargin { Width = 80, Type = TableWidthValues.Dxa },
                    new BottomMargin { Width = "20", Type = TableWidthUnitValues.Dxa },
                    new TableCellRightMargin { Width = 80, Type = TableWidthValues.Dxa })),
            grid);
    }

    private static TableBorders Borders(BorderValues outer, BorderValues insideHorizontal, string color) => new(
        new TopBorder { Val = outer, Size = 4, Color = color },
        new LeftBorder { Val = outer, Size = 4, Color = color },
        new BottomBorder { Val = outer, Size = 4, Color = color },
        new RightBorder { Val = outer, Size = 4, Color = color },
        new InsideHorizontalBorder { Val = insideHorizontal, Size = 4, Color = color },
        new InsideVerticalBorder { Val = outer, Size = 4, Color = color });

    private static T Edge<T>(string color) where T : BorderType, new() =>
        new() { Val = BorderValues.Single, Size = 4, Color = color };

    private static TableCell Cell(int percent, TableCellBorders? borders, params OpenXmlElement[] content)
    {
        var properties = new TableCellProperties(new TableCellWidth { Width = (percent * 50).ToString(), Type = TableWidthUnitValues.Pct });
        if (borders is not null) properties.Append(borders);
        var cell = new TableCell(properties);
        cell.Append(content);
        return cell;
    }

    private static ParagraphProperties Spacing(int afterPoints, JustificationValues? justification = null)
    {
        // Le schéma impose l'ordre : l'espacement avant la justification.
        var properties = new ParagraphProperties(new SpacingBetweenLines { Before = "0", After = (afterPoints * 20).ToString() });
        if (justification is { } value) properties.Append(new Justification { Val = value });
        return properties;
    }

    private static Run Run(TemplateText text)
    {
        var properties = new RunProperties();
        if (text.Bold) properties.Append(new Bold());
        if (text.Italic) properties.Append(new Italic());
        if (!string.IsNullOrEmpty(text.Color)) properties.Append(new Color { Val = text.Color.TrimStart('#') });
        properties.Append(new FontSize { Val = (text.Size * 2).ToString() });
        return new Run(properties, new Text(text.Text) { Space = SpaceProcessingModeValues.Preserve });
    }
}
