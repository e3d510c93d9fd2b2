/*
 * Bindable parts of the simulation screen: an earning line holding an earning id and an amount,
 * and a fund choice pairing a fund DTO with a checkbox state. Both notify changes through the base
 * Set.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.ViewModels;

namespace QuadaNex.Client.Wpf.Models;

/// <summary>Ligne de gain de la simulation.</summary>
public sealed class SimulationEarningRow : ObservableBase
{
    private Guid _earningId;
    private decimal _amount;

    public Guid EarningId
    {
        get => _earningId;
        set => Set(ref _earningId, value);
    }

    public decimal Amount
    {
        get => _amount;
        set => Set(ref _amount, value);
    }
}

/// <summary>Fonds cochable de la simulation.</summary>
public sealed class SimulationFundChoice : ObservableBase
{
    private bool _isSelected;

    public SimulationFundChoice(FundDto fund)
    {
        Fund = fund;
    }

    /// <summary>
    /// The fund is set once in the constructor. Only IsSelected changes and raises notifications.
    /// </summary>
    public FundDto Fund { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set => Set(ref _isSelected, value);
    }
}
