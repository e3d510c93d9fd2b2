namespace QuadaNex.Client.Wpf.Services.Printing;

/// <summary>
/// Describes all placeholders available for a document template, as a typed context. It is the contract between
/// the client (which knows what it passes to the renderer) and the template author (who needs the placeholder
/// names). Loops over a collection are exposed on the item: inside the loop, "{{Ligne.reference}}" refers to one
/// item.
///</summary>
public sealed record PrintDocumentInfo(
    string Template, string Title, string? Description, IReadOnlyList<PrintFieldGroup> Groups)
{
    /// <summary>Every declared placeholder, top level and per loop.</summary>
    public IEnumerable<PrintField> Fields => Groups.SelectMany(g => g.Fields);

    /// <summary>Resolves a declared placeholder by its path.</summary>
    public PrintField? Find(string path) =>
        Fields.FirstOrDefault(f => string.Equals(f.Path, path, StringComparison.OrdinalIgnoreCase));

    /// <summary>The loop group whose prefix matches <paramref name="prefix"/>, if any.</summary>
    public PrintFieldGroup? Group(string prefix) =>
        Groups.FirstOrDefault(g => g.Prefix.Length > 0
            && string.Equals(g.Prefix, prefix, StringComparison.OrdinalIgnoreCase));
}

/// <summary>
/// One placeholder a template may use. Path is relative to the current group: at the top level it is absolute
/// ("Banque.intitule"), inside a loop it is relative to the item ("reference").
///</summary>
public sealed record PrintField(string Path, string Description, PrintFieldKind Kind, string? Example)
{
    /// <summary>True when the value is a collection walked by a <c>foreach</c> block.</summary>
    public bool Repeated { get; init; }

    /// <summary>The placeholder to copy, with its format when the renderer expects one.</summary>
    public string Placeholder => Kind switch
    {
        PrintFieldKind.Amount => "{{" + Path + ":N2}}",
        PrintFieldKind.Date => "{{" + Path + ":dd/MM/yyyy}}",
        PrintFieldKind.Condition => "{{?" + Path + "}}",
        PrintFieldKind.Image => "{{@" + Path + ":5x2}}",
        _ => "{{" + Path + "}}"
    };

    /// <summary>Short French label for the value kind, to show before the description.</summary>
    public string KindLabel => Kind switch
    {
        PrintFieldKind.Amount => "Montant",
        PrintFieldKind.Number => "Nombre",
        PrintFieldKind.Date => "Date",
        PrintFieldKind.Condition => "Oui / non",
        PrintFieldKind.Image => "Image",
        _ => "Texte"
    };
}
