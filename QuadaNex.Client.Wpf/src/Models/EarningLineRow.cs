using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Client.Wpf.Models;

/// <summary>
/// Une ligne de la saisie des éléments du mois.
/// </summary>
public sealed class EarningLineRow : QuadaNex.Client.Wpf.ViewModels.ObservableBase
{
    /// <summary>
    /// Référence de l'élément de bulletin.
    /// </summary>
    public Guid EarningId { get; set => Set(ref field, value); }

    public decimal Amount { get; set => Set(ref field, value); }

    /// <summary>
    /// The amount is sent as entered. A zero amount still produces an entry.
    /// </summary>
    public EarningEntry ToEntry() => new(EarningId, Amount);
}
