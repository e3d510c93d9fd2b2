/*
 * Editor copy of one dated family situation. From copies it in from a FamilySituation, and
 * ToSituation turns it back into one.
 */
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Client.Wpf.Models;

/// <summary>
/// Une situation familiale dans l'éditeur de dossier.
/// </summary>
public sealed class FamilyRow
{
    public Guid Id { get; set; }
    /// <summary>
    /// A new row starts dated today. The date is nullable so the editor can clear it, and
    /// ToSituation then refuses the row.
    /// </summary>
    public DateTime? EffectiveFrom { get; set; } = DateTime.Today;
    public MaritalStatus MaritalStatus { get; set; } = MaritalStatus.Single;
    public int Children { get; set; }
    public int Dependants { get; set; }

    public static FamilyRow From(FamilySituation f) => new()
    {
        Id = f.Id,
        EffectiveFrom = f.EffectiveFrom,
        MaritalStatus = f.MaritalStatus,
        Children = f.Children,
        Dependants = f.Dependants,
    };

    /// <exception cref="InvalidOperationException">
    /// La ligne n'a pas de date d'effet.
    /// </exception>
    public FamilySituation ToSituation() => new(
        Id,
        EffectiveFrom ?? throw new InvalidOperationException("Chaque situation a une date d'effet."),
        MaritalStatus,
        Children,
        Dependants);
}
