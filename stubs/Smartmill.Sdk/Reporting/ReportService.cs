// Stand-in du SDK de l'éditeur (Smartmill.Sdk) : seuls les membres que le client appelle.
using Smartmill.Sdk.Reporting.Html;

namespace Smartmill.Sdk.Reporting;

/// <summary>Réglages du moteur d'états (section <c>Reporting</c> de la configuration).</summary>
public sealed class ReportOptions
{
    /// <summary>Le dossier des modèles Word.</summary>
    public string TemplatesFolder { get; set; } = string.Empty;
}

/// <summary>Trouve les modèles Word d'un dossier et les remplit avec les données.</summary>
public sealed class ReportService
{
    private static readonly string[] Extensions = [".docx", ".dotx"];
    private readonly ReportOptions _options;

    public ReportService(ReportOptions options) => _options = options;

    /// <summary>Le chemin du premier modèle présent parmi <paramref name="names"/> (nom avec ou sans
    /// extension .docx/.dotx) ; null si aucun.</summary>
    public string? FindTemplate(params string[] names)
    {
        foreach (var name in names.Where(n => !string.IsNullOrWhiteSpace(n)))
        {
            var path = Path.Combine(_options.TemplatesFolder, name);
            if (Extensions.Contains(Path.GetExtension(name), StringComparer.OrdinalIgnoreCase) && File.Exists(path))
                return path;
            foreach (var extension in Extensions)
                if (File.Exists(path + extension))
                    return path + extension;
        }
        return null;
    }

    /// <summary>
    /// Remplit le modèle : <c>{{Chemin:format}}</c> prend la valeur, <c>{{?Chemin}}</c> / <c>{{!Chemin}}</c> gardent
    /// le paragraphe (ou la ligne avec <c>:ligne</c>) si la valeur est vraie / fausse, <c>{{@Chemin:5x2}}</c> pose
    /// l'image ; une ligne de tableau qui cite une liste est répétée pour chacun de ses éléments.
    /// Le modèle est lu tout de suite ; le HTML est produit à la première lecture de <see cref="ReportDocument.Html"/>.
    /// </summary>
    public ReportDocument Render(string templatePath, IDictionary<string, object?> data, string title)
    {
        byte[] template;
        // Lu sans verrou : le modèle peut être ouvert dans Word au même moment.
        using (var source = new FileStream(templatePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
        using (var memory = new MemoryStream())
        {
            source.CopyTo(memory);
            template = memory.ToArray();
        }
        return new ReportDocument(title, () => HtmlRenderer.Render(template, data, title));
    }
}

/// <summary>Un document rempli, prêt pour l'aperçu ou l'export.</summary>
public sealed class ReportDocument
{
    private readonly Lazy<HtmlReport> _html;

    internal ReportDocument(string title, Func<HtmlReport> render)
    {
        Title = title;
        _html = new Lazy<HtmlReport>(render, LazyThreadSafetyMode.ExecutionAndPublication);
    }

    public string Title { get; }

    /// <summary>Le document en HTML, calculé à la première lecture.</summary>
    public HtmlReport Html => _html.Value;
}
