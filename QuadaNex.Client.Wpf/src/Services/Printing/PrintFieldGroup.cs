namespace QuadaNex.Client.Wpf.Services.Printing;

/// <summary>Un groupe de champs imprimables : <c>Prefix</c> vide pour la racine du modèle, sinon un namespace pointé (<c>Salarie</c>, <c>Bulletin.Gains</c>, <c>Banque.Agios</c>, …).</summary>
public sealed record PrintFieldGroup(string Prefix, string Title, string Hint, bool Repeated, IReadOnlyList<PrintField> Fields)
{
    /// <summary>Motif à saisir dans Word pour boucler sur un groupe répété ; vide au niveau racine.</summary>
    public string Pattern => Prefix.Length == 0 ? string.Empty : "· " + Prefix + ".*";
}
