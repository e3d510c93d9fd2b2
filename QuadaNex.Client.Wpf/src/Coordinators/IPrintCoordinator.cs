using System.Windows;
using System.Collections.Generic;
using System.Threading.Tasks;
using QuadaNex.Client.Wpf.Services.Mail;

namespace QuadaNex.Client.Wpf.Coordinators;

/// <summary>
/// Pilote l'édition des états : aperçu, export, et le parcours complet menant de l'édition au
/// destinataire.
/// </summary>
public interface IPrintCoordinator
{
    /// <summary>Le dossier où résident les gabarits éditables.</summary>
    string TemplatesFolder { get; }

    /// <summary>La devise d'impression.</summary>
    string Currency { get; }

    /// <summary>Ouvre l'aperçu.</summary>
    /// <param name="title">Le titre de la fenêtre.</param>
    /// <param name="data">Les données fusionnées.</param>
    /// <param name="templateNames">Les gabarits pris en compte.</param>
    Task PreviewAsync(string title, IDictionary<string, object?> data, params string[] templateNames);

    /// <summary>Exporte en PDF au lieu d'ouvrir l'aperçu.</summary>
    /// <param name="title">Le titre du document.</param>
    /// <param name="data">Les données fusionnées.</param>
    /// <param name="path">Le fichier produit.</param>
    /// <param name="templateNames">Les gabarits pris en compte.</param>
    Task ExportPdfAsync(
        string title, IDictionary<string, object?> data, string path, params string[] templateNames);

    /// <summary>Ouvre l'aperçu, puis, à la fermeture, propose l'envoi par courrier.</summary>
    /// <param name="title">Le titre de la fenêtre.</param>
    /// <param name="data">Les données fusionnées.</param>
    /// <param name="mail">Le message de repli.</param>
    /// <param name="sendNow">L'envoi automatique, sans revue.</param>
    /// <param name="templateNames">Les gabarits pris en compte.</param>
    Task PreviewAsync(string title, IDictionary<string, object?> data, MailDraft mail, bool sendNow,
                      params string[] templateNames);
}
