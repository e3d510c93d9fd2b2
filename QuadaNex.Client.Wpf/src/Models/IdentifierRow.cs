using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Client.Wpf.Models;

/// <summary>
/// Un identifiant sans équivalent dans la paie : la mutuelle, la
/// caisse complémentaire, etc.
/// </summary>
/// <remarks>
/// <para>
/// Le libellé est libre ; les entrées de <see cref="Suggestions"/> sont
/// des suggestions, pas des bornes.
/// </para>
/// </remarks>
public sealed class IdentifierRow
{
    /// <summary>
    /// Both values start empty rather than null, so a row added in the grid converts without a null
    /// check.
    /// </summary>
    public string Label { get; set; } = string.Empty;
    public string Number { get; set; } = string.Empty;

    /// <summary>
    /// Les organismes les plus courants, proposés dans la liste
    /// déroulante. La saisie reste libre.
    /// </summary>
    public static IReadOnlyList<string> Suggestions { get; } =
        ["CIMR", "Caisse complémentaire", "Mutuelle", "CNOPS", "RCAR", "Autre"];

    /// <summary>
    /// Copies the label as stored, even when it is not one of the suggestions.
    /// </summary>
    public static IdentifierRow From(OtherIdentifier i) => new()
    {
        Label = i.Label,
        Number = i.Number,
    };

    /// <summary>
    /// The label and number are passed through unchanged, with no trimming or checks.
    /// </summary>
    public OtherIdentifier ToIdentifier() => new(Label, Number);
}
