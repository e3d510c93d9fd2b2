using System.IO;
using System.Windows;
using Microsoft.Extensions.Configuration;
using Smartmill.Sdk.Reporting;
using Smartmill.Sdk.Reporting.Html;
using Smartmill.Sdk.Reporting.Templates;
using Smartmill.Sdk.Reporting.Wpf;
using Smartmill.Sdk.Wpf.Utils;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Notifications;

namespace QuadaNex.Client.Wpf.Services.Printing;

/// <summary>Impression et aperçu des documents (Smartmill.Sdk.Reporting : modèle Word → Word/PDF/HTML).</summary>
public sealed class PrintService : IPrintService
{
    private readonly IConfiguration _configuration;
    private readonly IWorkspaceService? _workspace;
    private readonly IBusyService? _busy;
    private readonly string _root;
    private readonly INotificationService? _notifications;
    private readonly Dictionary<string, ReportService> _reports = new(StringComparer.OrdinalIgnoreCase);
    private readonly object _gate = new();
    private readonly Dictionary<string, DateTime> _checked = new(StringComparer.OrdinalIgnoreCase);

    public PrintService(IConfiguration configuration, IWorkspaceService? workspace = null,
        IBusyService? busy = null, INotificationService? notifications = null)
    {
        _configuration = configuration;
        _notifications = notifications;
        _busy = busy;
        _workspace = workspace;
        _root = !string.IsNullOrEmpty(configuration["Reporting:TemplatesFolder"])
            ? configuration["Reporting:TemplatesFolder"]!
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuadaNex", "Modeles");
        Currency = !string.IsNullOrEmpty(configuration["Reporting:Currency"])
            ? configuration["Reporting:Currency"]! : "DH";
        UseCurrentFolder();
        if (workspace is not null)
            workspace.CurrentCompanyChanged += (_, _) => UseCurrentFolder(); // dossier de modèles de la nouvelle société
    }

    /// <summary>Pointe l'éditeur ET le rendu sur le dossier de la société en cours. En best-effort : un dossier inaccessible n'empêche pas l'application de continuer — le dossier est de nouveau préparé au premier rendu, qui peut échouer de façon catchable.</summary>
    private void UseCurrentFolder()
    {
        var folder = CurrentFolder();
        PrintTemplates.Folder = folder;
        if (_workspace?.CurrentCompany is null) return; // avant connexion : dossier racine, rien à préparer
        // Only I/O and access errors are swallowed. Any other exception from Prepare still
        // escapes, and from the constructor or the company-changed handler it can reach the UI.
        try { Prepare(folder); } catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }

    /// <summary>Dossier des modèles de la société courante (<c>TemplatesFolder\{Code}</c>, créé à la demande).</summary>
    public string TemplatesFolder => CurrentFolder();

    /// <summary>Symbole monétaire des documents : <c>Reporting:Currency</c>, « DH » par défaut.</summary>
    public string Currency { get; }

    private string CurrentFolder()
    {
        var company = _workspace?.CurrentCompany;
        return company is null ? _root : CompanyFolder(_root, company.Code);
    }

    /// <summary>Sous-dossier d'une société dans le répertoire racine (code nettoyé ; <c>Societe</c> sinon).</summary>
    internal static string CompanyFolder(string root, string companyCode)
    {
        var invalid = Path.GetInvalidFileNameChars();
        // Trimming only the ends means a code such as "A/B" becomes "A_B", while " . " is left
        // empty and falls back to "Societe". Two different codes can therefore map to the same
        // folder.
        var safe = new string((companyCode ?? string.Empty).Trim().Select(c => invalid.Contains(c) ? '_' : c).ToArray())
            .Trim('.', ' ');
        // A code that is empty or null after cleaning gives root\Societe. It never gives the root
        // itself, so a company never writes into the shared seed folder.
        return Path.Combine(root, safe.Length == 0 ? "Societe" : safe);
    }

    private ReportService ReportsOf(string folder)
    {
        lock (_gate)
        {
            // There is one ReportService per folder, kept for the lifetime of this service. The
            // key ignores case, which matches Windows paths.
            if (_reports.TryGetValue(folder, out var service)) return service;
            // The configuration is read again only when a folder is used for the first time. A
            // later change to the Reporting section does not reach services already cached.
            var options = _configuration.GetSection("Reporting").Get<ReportOptions>() ?? new ReportOptions();
            options.TemplatesFolder = folder; // le dossier de la société effective l'emporte sur le chemin configuré
            return _reports[folder] = new ReportService(options);
        }
    }

    /// <summary>Prépare le dossier de modèles de la société : à sa création, il reçoit une copie des modèles Word
    /// du dossier racine (sans écraser de fichier présent), puis les modèles standard y sont assurés.</summary>
    private void Prepare(string folder)
    {
        // Seeding runs only the first time a company folder is created and only when the shared
        // root exists. A folder that already exists is never reseeded, even if it is empty.
        if (!Directory.Exists(folder) && !string.Equals(folder, _root, StringComparison.OrdinalIgnoreCase)
            && Directory.Exists(_root))
        {
            Directory.CreateDirectory(folder);
            foreach (var f in Directory.EnumerateFiles(_root).Where(f =>
                         f.EndsWith(".docx", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".dotx", StringComparison.OrdinalIgnoreCase)))
                File.Copy(f, Path.Combine(folder, Path.GetFileName(f)), false);
        }
        // This runs on every render as well as on a company switch, so standard templates the user
        // deleted come back in the company folder.
        PrintTemplates.EnsureDefaults(folder);
    }

    /// <param name="templateNames">Premier modèle trouvé dans le dossier de la société.</param>
    public Task PreviewAsync(string title, IDictionary<string, object?> data, params string[] templateNames)
        => PreviewAsync(title, data, null, templateNames);

    /// <summary>Rendu HTML du document.</summary>
    public async Task<HtmlReport> RenderHtmlAsync(string title, IDictionary<string, object?> data, params string[] templateNames)
        => (await RenderAsync(title, data, templateNames)).Html;

    /// <summary>Rendu commun : modèle Word → document moteur, préparé hors du thread UI.</summary>
    private async Task<ReportDocument> RenderAsync(string title, IDictionary<string, object?> data, string[] templateNames)
    {
        // The company can change while Task.Run is working. Resolving the folder here keeps
        // rendering on the company that was active when the call was made.
        var folder = CurrentFolder(); // résolu une seule fois, avant de quitter le thread appelant
        // Disposing the busy scope ends the indicator even when the render throws, for example
        // with FileNotFoundException.
        using var busy = _busy?.Begin("Préparation du document…");
        var (result, issue) = await Task.Run(() =>
        {
            Prepare(folder);
            var reports = ReportsOf(folder);
            // The template names are tried in the order given. If none is found, the exception
            // lists every name joined with "ou".
            var template = reports.FindTemplate(templateNames)
                ?? throw new FileNotFoundException($"Aucun modèle « {string.Join(" » ou « ", templateNames)} » dans {folder}.");
            var rendered = reports.Render(template, data, title);
            _ = rendered.Html; // WebView2 relit result.Html plus tard — on le calcule dans ce Task.Run
            return (rendered, Check(template));
        });
        if (issue is not null)
            _notifications?.Warning(issue, "Modèle d'impression", TimeSpan.FromSeconds(15)); // signal, jamais bloquant : le rendu va quand même.
        return result;
    }

    /// <summary>Inspecte le modèle lorsqu'il a changé depuis la dernière vérification et renvoie l'avertissement à afficher ;
    /// null sans notifications, pour un modèle absent du catalogue, inchangé, sans erreur ou illisible.</summary>
    private string? Check(string template)
    {
        // Returning early keeps _checked empty when there are no notifications, so nothing is
        // inspected that could never be shown.
        if (_notifications is null || PrintFieldCatalog.For(template) is not { } info) return null;
        try
        {
            var modified = File.GetLastWriteTimeUtc(template);
            lock (_gate)
            {
                // The timestamp is recorded before inspection. A template therefore warns only
                // once per write time, even if inspection later throws an I/O error.
                if (_checked.TryGetValue(template, out var seen) && seen == modified) return null;
                _checked[template] = modified;
            }
            var errors = TemplateInspector.Inspect(template, info).Where(i => i.IsError).ToList();
            if (errors.Count == 0) return null;
            // At most three distinct non-empty placeholders are named, while the count covers
            // every error. For example, with 5 errors on A, A, B, C, D the message reads "5
            // erreur(s) (A, B, C)".
            var places = string.Join(", ", errors.Select(e => e.Placeholder).Where(p => p.Length > 0).Distinct().Take(3));
            return $"Le modèle « {Path.GetFileNameWithoutExtension(template)} » contient {errors.Count} erreur(s){(places.Length > 0 ? " (" + places + ")" : string.Empty)} : "
                 + "ces champs ne s'impriment pas correctement. Vérifiez-le dans Paramétrage › Modèles d'impression.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null; // modèle illisible — l'aperçu le montre déjà, inutile d'empiler une alerte.
        }
    }

    /// <summary>Aperçu du document. <paramref name="templateNames"/> = premier modèle trouvé dans le dossier de la société.</summary>
    public async Task PreviewAsync(string title, IDictionary<string, object?> data, ReportPreviewOptions? options, params string[] templateNames)
        => ReportPreview.Show(await RenderAsync(title, data, templateNames), preview: options);
}
