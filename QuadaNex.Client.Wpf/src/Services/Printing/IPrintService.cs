using System.Collections.Generic;
using System.Threading.Tasks;
using Smartmill.Sdk.Reporting.Html;
using Smartmill.Sdk.Reporting.Wpf;

namespace QuadaNex.Client.Wpf.Services.Printing;

/// <summary>Imprime les états de QuadaNex.</summary>
public interface IPrintService
{
    /// <summary>Le dossier où résident les modèles éditables.</summary>
    string TemplatesFolder { get; }

    /// <summary>La devise d'impression.</summary>
    string Currency { get; }

    /// <summary>Compose un ou plusieurs modèles sur des données, puis ouvre l'aperçu.</summary>
    /// <param name="title">Le titre de la fenêtre d'aperçu.</param>
    /// <param name="data">Les données fusionnées.</param>
    /// <param name="templateNames">Les modèles pris en compte.</param>
    Task PreviewAsync(string title, IDictionary<string, object?> data, params string[] templateNames);

    /// <summary>Compose un ou plusieurs modèles sur des données, sans ouvrir l'aperçu.</summary>
    /// <param name="title">Le titre du document.</param>
    /// <param name="data">Les données fusionnées.</param>
    /// <param name="templateNames">Les modèles pris en compte.</param>
    /// <returns>Le document composé.</returns>
    Task<HtmlReport> RenderHtmlAsync(
        string title, IDictionary<string, object?> data, params string[] templateNames);

    /// <summary>Compose un ou plusieurs modèles sur des données, puis ouvre l'aperçu avec des
    /// options sur mesure.</summary>
    /// <param name="title">Le titre de la fenêtre d'aperçu.</param>
    /// <param name="data">Les données fusionnées.</param>
    /// <param name="options">Les options de l'aperçu.</param>
    /// <param name="templateNames">Les modèles pris en compte.</param>
    Task PreviewAsync(
        string title, IDictionary<string, object?> data, ReportPreviewOptions options,
        params string[] templateNames);
}
