using System.Windows;

using Smartmill.Sdk.Reporting.Wpf;

using QuadaNex.Client.Wpf.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Mail;
using QuadaNex.Client.Wpf.Services.Notifications;
using QuadaNex.Client.Wpf.Services.Printing;

namespace QuadaNex.Client.Wpf.Coordinators;

/// <summary>
/// Impression partagée : renseigne Societe, Devise et DateImpression sur chaque appel, sans écraser
/// ce que l'appelant a déjà posé, puis confie l'aperçu ou l'export PDF au service d'impression ;
/// l'aperçu peut proposer l'envoi du document par e-mail.
/// </summary>
public sealed class PrintCoordinator : IPrintCoordinator
{
    private readonly IPrintService _print;
    private readonly INotificationService _notifications;
    private readonly IMailCoordinator _mail;
    private readonly IWorkspaceService? _workspace;

    /// <summary>Câble rendu, notifications et messagerie déjà construits, plus l'espace de travail courant pour la société.</summary>
    public PrintCoordinator(IPrintService print, INotificationService notifications,
                            IMailCoordinator mail, IWorkspaceService? workspace = null)
    {
        _print = print;
        _notifications = notifications;
        _mail = mail;
        _workspace = workspace;
    }

    /// <summary>Répertoire des gabarits d'impression.</summary>
    public string TemplatesFolder => _print.TemplatesFolder;

    /// <summary>Devise appliquée aux documents.</summary>
    public string Currency => _print.Currency;

    /// <summary>Affiche l'aperçu du document rendu à partir des gabarits donnés.</summary>
    public Task PreviewAsync(string title, IDictionary<string, object?> data, params string[] templateNames)
        => PreviewAsync(title, data, options: null, templateNames);

    /// <summary>
    /// Affiche l'aperçu avec un bouton pour envoyer le document rendu par e-mail, en pièce jointe.
    /// <paramref name="sendNow"/> ouvre directement la fenêtre de composition à l'ouverture de l'aperçu.
    /// </summary>
    public Task PreviewAsync(string title, IDictionary<string, object?> data, MailDraft draft,
                             bool sendNow, params string[] templateNames)
    {
        // A new draft is made with the rendered PDF appended, so the caller's draft and its
        // attachment list are left unchanged.
        return PreviewAsync(title, data, new ReportPreviewOptions
        {
            SendLabel = "Envoyer par e-mail…",
            SendOnOpen = sendNow,
            Send = (pdf, owner) => _mail.ComposeAsync(
                draft with { Attachments = [.. draft.Attachments, pdf] }, owner)
        }, templateNames);
    }

    /// <summary>Enregistre le document rendu au format PDF.</summary>
    public async Task ExportPdfAsync(string title, IDictionary<string, object?> data,
                                     string path, params string[] templateNames)
    {
        // TryAdd keeps values the caller already set; the caller's dictionary is modified in
        // place.
        data.TryAdd("Societe", PrintData.Company(_workspace?.CurrentCompany));
        data.TryAdd("Devise", Currency);
        data.TryAdd("DateImpression", DateTime.Now);

        // Unlike the preview, rendering and export errors propagate to the caller instead of being
        // shown as a notification.
        var html = await _print.RenderHtmlAsync(title, data, templateNames);

        await PdfExporter.ExportAsync(html, path);
    }

    /// <summary>Prépare les données communes (Societe, Devise, DateImpression), puis confie l'aperçu au service d'impression.</summary>
    private async Task PreviewAsync(string title, IDictionary<string, object?> data,
                                    ReportPreviewOptions? options, string[] templateNames)
    {
        try
        {
            // The common keys are added inside the try so that a failing company lookup is also
            // reported as a preview error.
            data.TryAdd("Societe", PrintData.Company(_workspace?.CurrentCompany));
            data.TryAdd("Devise", Currency);
            data.TryAdd("DateImpression", DateTime.Now);

            await _print.PreviewAsync(title, data, options, templateNames);
        }
        catch (Exception ex)
        {
            // Failures are turned into a notification, so the awaiting caller never sees an
            // exception.
            _notifications.Error($"L'aperçu n'a pas pu être préparé : {ex.GetBaseException().Message}", title);
        }
    }
}
