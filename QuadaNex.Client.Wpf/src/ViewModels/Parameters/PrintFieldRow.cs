using QuadaNex.Client.Wpf.Services.Printing;

namespace QuadaNex.Client.Wpf.ViewModels.Parameters;

/// <summary>
/// Un champ du catalogue d'impression, tel qu'il doit figurer dans le modèle Word.
/// Ligne de grille (le champ et le groupe sous lequel il est rattaché dans le modèle).
/// </summary>
public sealed class PrintFieldRow
{
    public PrintFieldRow(PrintFieldGroup group, PrintField field)
    {
        Group = group;
        Field = field;
    }

    public PrintFieldGroup Group { get; }

    public PrintField Field { get; }

    /// <summary>
    /// Exposed directly so the grid can bind to the placeholder without going through Field.
    /// </summary>
    public string Placeholder => Field.Placeholder;
}
