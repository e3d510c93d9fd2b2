using System;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// One row of the stock-option grant grid: issuing organisation, shares acquired,
/// distributed and sold, subscription price, grant and exercise dates and values,
/// personal contribution, salary supplement and transfer date.
///
/// A pure mirror of the domain projection (<see cref="StockOptionGrant"/>) so the
/// WPF canvas edits it like any other grid.
/// </summary>
public sealed class StockOptionRow : ObservableBase
{
    private Guid? _employeeId;
    /// <summary>
    /// Never null: the setter replaces null with an empty string before it reaches the domain
    /// record.
    /// </summary>
    private string _organization = string.Empty;
    private int _acquiredShares;
    private int _distributedShares;
    private decimal _buyingPrice;
    private DateTime? _grantDate;
    private decimal _grantedShareValue;
    private DateTime? _exerciseDate;
    private decimal _exercisedShareValue;
    private decimal _contribution;
    private decimal _salarySupplement;
    private int _soldShares;
    private DateTime? _transferDate;

    /// <summary>
    /// Parameterless so the grid can add a blank row; employee and grant date start null.
    /// </summary>
    public StockOptionRow() { }

    /// <summary>
    /// Fills backing fields directly, so building a row from a grant raises no change notification.
    /// </summary>
    public StockOptionRow(StockOptionGrant o)
    {
        _employeeId = o.EmployeeId;
        _organization = o.Organization;
        _acquiredShares = o.AcquiredShares;
        _distributedShares = o.DistributedShares;
        _buyingPrice = o.BuyingPrice;
        _grantDate = o.GrantDate;
        _grantedShareValue = o.GrantedShareValue;
        _exerciseDate = o.ExerciseDate;
        _exercisedShareValue = o.ExercisedShareValue;
        _contribution = o.Contribution;
        _salarySupplement = o.SalarySupplement;
        _soldShares = o.SoldShares;
        _transferDate = o.TransferDate;
    }

    public Guid? EmployeeId { get => _employeeId; set => Set(ref _employeeId, value); }

    /// <summary>Organisme émetteur — free text.</summary>
    public string Organization { get => _organization; set => Set(ref _organization, value ?? string.Empty); }

    /// <summary>Nº actions acquises.</summary>
    public int AcquiredShares { get => _acquiredShares; set => Set(ref _acquiredShares, value); }

    /// <summary>Nº actions réparties.</summary>
    public int DistributedShares { get => _distributedShares; set => Set(ref _distributedShares, value); }

    /// <summary>Prix de souscription.</summary>
    public decimal BuyingPrice { get => _buyingPrice; set => Set(ref _buyingPrice, value); }

    /// <summary>Date d'attribution.</summary>
    public DateTime? GrantDate { get => _grantDate; set => Set(ref _grantDate, value); }

    /// <summary>Valeur d'attribution des actions.</summary>
    public decimal GrantedShareValue { get => _grantedShareValue; set => Set(ref _grantedShareValue, value); }

    /// <summary>Date d'exercice de l'option (nullable).</summary>
    public DateTime? ExerciseDate { get => _exerciseDate; set => Set(ref _exerciseDate, value); }

    /// <summary>Valeur d'exercice des actions.</summary>
    public decimal ExercisedShareValue { get => _exercisedShareValue; set => Set(ref _exercisedShareValue, value); }

    /// <summary>Apport personnel versé.</summary>
    public decimal Contribution { get => _contribution; set => Set(ref _contribution, value); }

    /// <summary>Supplément de salaire.</summary>
    public decimal SalarySupplement { get => _salarySupplement; set => Set(ref _salarySupplement, value); }

    /// <summary>Nº actions vendues.</summary>
    public int SoldShares { get => _soldShares; set => Set(ref _soldShares, value); }

    /// <summary>Date de transfert / vente (nullable).</summary>
    public DateTime? TransferDate { get => _transferDate; set => Set(ref _transferDate, value); }

    /// <summary>
    /// Projection → domain record, or a French message naming what is missing
    /// (salarié and date d'attribution are nullable here, and required there).
    /// </summary>
    public (StockOptionGrant? Grant, string? Error) ToGrant()
    {
        // Employee is checked first, so a row missing both employee and grant date reports only
        // the employee.
        if (EmployeeId is not { } employeeId)
            return (null, "le salarié est obligatoire.");
        if (GrantDate is not { } grantDate)
            return (null, "la date d'attribution est obligatoire.");
        // The constructor takes SoldShares and TransferDate before SalarySupplement, unlike the
        // field order here; arguments are positional, so keep this order.
        return (new StockOptionGrant(employeeId, Organization, AcquiredShares, DistributedShares, BuyingPrice,
            grantDate, GrantedShareValue, ExerciseDate, ExercisedShareValue, Contribution, SoldShares,
            TransferDate, SalarySupplement), null);
    }
}
