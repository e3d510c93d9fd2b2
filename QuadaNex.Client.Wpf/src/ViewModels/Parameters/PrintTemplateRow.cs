using QuadaNex.Client.Wpf.Services.Printing;

namespace QuadaNex.Client.Wpf.ViewModels.Parameters;

/// <summary>
/// Modèle de document imprimé affiché par la page <i>Modèles d'impression</i> (standard, catégorie
/// Application) : le texte et la mise en page des documents (bulletin, facture…) vivent dans des
/// modèles Word que l'on peut modifier.
///
/// Ligne de modèle (Name = id du document, Document = catalogue des champs du document,
/// Path = modèle sur ce poste, null si absent, IsShipped / IsUnchanged = état par rapport au standard).
/// </summary>
public sealed record PrintTemplateRow(
    string Name,
    PrintDocumentInfo Document,
    string? Path,
    bool IsShipped,
    bool IsUnchanged)
{
    /// <summary>Intitulé de rubrique, d'après le libellé du document (« Bulletin de paie », « Facture »…).</summary>
    public string Title => Name.StartsWith("BulletinDePaie - ", StringComparison.OrdinalIgnoreCase)
        ? Document.Title + " – " + Name["BulletinDePaie - ".Length..]
        : Document.Title;

    /// <summary>Nom du fichier sur ce poste.</summary>
    public string FileName => Path is null
        ? Name + ".docx (absent)"
        : System.IO.Path.GetFileName(Path);

    /// <summary>État par rapport aux modèles livrés.</summary>
    public string State
        => Path is null ? "Absent" : IsUnchanged ? "Standard" : IsShipped ? "Personnalisé" : "Modèle ajouté";

    /// <summary>
    /// Missing files are never counted as customized.
    /// </summary>
    public bool IsCustomized => Path is not null && !IsUnchanged;

    /// <summary>Les nouveaux modèles se créent à partir de celui du bulletin.</summary>
    public bool IsPayslip => ReferenceEquals(Document, PrintFieldCatalog.Documents[0]);
}
