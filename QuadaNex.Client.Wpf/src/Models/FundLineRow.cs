using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Client.Wpf.Models;

/// <summary>
/// Une ligne de la saisie des fonds du mois.
/// </summary>
public sealed class FundLineRow : QuadaNex.Client.Wpf.ViewModels.ObservableBase
{
    /// <summary>
    /// Starts as an empty Guid until a fund is chosen. Both amounts go through unchanged.
    /// </summary>
    public Guid FundId { get; set => Set(ref field, value); }

    public decimal EmployeeAmount { get; set => Set(ref field, value); }

    public decimal EmployerAmount { get; set => Set(ref field, value); }

    /// <summary>
    /// The employee and employer amounts keep their order in the entry.
    /// </summary>
    public FundEntry ToEntry() => new(FundId, EmployeeAmount, EmployerAmount);
}
