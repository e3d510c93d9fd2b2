using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Office2010.Word.DrawingShape;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace QuadaNex.Client.Wpf.Services.Printing;

public static partial class TemplateInspector
{
    /// <summary>
    /// Inspecte un modèle Word lu en mémoire : le corps, les en-têtes et les pieds de page,
    /// paragraphe par paragraphe puis ligne de tableau par ligne de tableau.
    /// </summary>
    /// <exception cref="IOException">Le fichier n'est pas un document Word lisible.</exception>
    public static IReadOnlyList<TemplateIssue> Inspect(byte[] bytes, PrintDocumentInfo document)
    {
        var issues = new List<TemplateIssue>();
        try
        {
            using var stream = new MemoryStream(bytes, writable: false);
            using var word = WordprocessingDocument.Open(stream, false);
            var main = word.MainDocumentPart ?? throw new InvalidDataException("Le document ne contient pas de texte.");
            if (main.Document?.Body is { } body)
                InspectArea(body, "Corps du document", document, issues);
            foreach (var header in main.HeaderParts)
                if (header.Header is { } content)
                    InspectArea(content, "En-tête", document, issues);
            foreach (var footer in main.FooterParts)
                if (footer.Footer is { } content)
                    InspectArea(content, "Pied de page", document, issues);
        }
        catch (Exception ex) when (ex is OpenXmlPackageException or InvalidDataException or FileFormatException or System.Xml.XmlException)
        {
            // Un fichier abîmé ou qui n'est pas un .docx est « illisible », comme un fichier verrouillé.
            throw new IOException("Le modèle n'est pas un document Word lisible : " + ex.Message, ex);
        }

        return issues;
    }

    private static void InspectArea(OpenXmlElement root, string area, PrintDocumentInfo document, List<TemplateIssue> issues)
    {
        // Word double une zone de texte d'une copie de repli (VML) : seule la version principale
        // est lue, sinon chaque erreur y serait comptée deux fois.
        foreach (var paragraph in root.Descendants<Paragraph>().Where(IsShown))
            InspectParagraph(paragraph, paragraph.Ancestors<TextBoxInfo2>().Any() ? area + ", zone de texte" : area,
                document, issues);
        foreach (var row in root.Descendants<TableRow>().Where(IsShown))
            InspectRow(row, area, document, issues);
    }

    private static bool IsShown(OpenXmlElement element) => !element.Ancestors<AlternateContentFallback>().Any();
}
