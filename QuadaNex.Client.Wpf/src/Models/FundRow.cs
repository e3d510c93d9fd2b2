/*
 * Holds one contribution fund as an editable grid row, with employee and employer rates and
 * amounts side by side. From fills the properties from a FundDto, and ToCommand packs them into a
 * SaveFundCommand. Each setter relies on the Set helper of EditableRow to raise PropertyChanged
 * and to mark the row dirty only on a real change.
 */
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;

namespace QuadaNex.Client.Wpf.Models;

/// <summary>
/// Ligne de la grille des caisses : un <see cref="FundDto"/> aplati —
/// taux/montants employé-employeur, déductibilité, caractère retraite,
/// comptes comptables.
/// </summary>
public sealed class FundRow : EditableRow
{
    /// <summary>
    /// Code and Label start empty, and their setters store an empty string for null, so neither is
    /// ever null.
    /// </summary>
    private string _code = string.Empty;
    private string _label = string.Empty;
    private decimal _employeeRate;
    private decimal _employeeAmount;
    private decimal _employerRate;
    private decimal _employerAmount;
    private bool _deductibleFromTax;
    private decimal _deductibleCapPercent;
    private bool _deductedFromNet;
    private bool _isRetirement;
    /// <summary>
    /// The three accounts stay nullable and reach the command as typed, with no trimming or
    /// blank-to-null step.
    /// </summary>
    private string? _employeeAccount;
    private string? _employerAccount;
    private string? _expenseAccount;
    /// <summary>
    /// A new fund starts active, while every other flag starts false and every rate, amount and cap
    /// starts at zero.
    /// </summary>
    private bool _isActive = true;

    public string Code
    {
        get => _code;
        set => Set(ref _code, value ?? string.Empty);
    }

    public string Label
    {
        get => _label;
        set => Set(ref _label, value ?? string.Empty);
    }

    public decimal EmployeeRate
    {
        get => _employeeRate;
        set => Set(ref _employeeRate, value);
    }

    public decimal EmployeeAmount
    {
        get => _employeeAmount;
        set => Set(ref _employeeAmount, value);
    }

    public decimal EmployerRate
    {
        get => _employerRate;
        set => Set(ref _employerRate, value);
    }

    public decimal EmployerAmount
    {
        get => _employerAmount;
        set => Set(ref _employerAmount, value);
    }

    public bool DeductibleFromTax
    {
        get => _deductibleFromTax;
        set => Set(ref _deductibleFromTax, value);
    }

    public decimal DeductibleCapPercent
    {
        get => _deductibleCapPercent;
        set => Set(ref _deductibleCapPercent, value);
    }

    public bool DeductedFromNet
    {
        get => _deductedFromNet;
        set => Set(ref _deductedFromNet, value);
    }

    public bool IsRetirement
    {
        get => _isRetirement;
        set => Set(ref _isRetirement, value);
    }

    public string? EmployeeAccount
    {
        get => _employeeAccount;
        set => Set(ref _employeeAccount, value);
    }

    public string? EmployerAccount
    {
        get => _employerAccount;
        set => Set(ref _employerAccount, value);
    }

    public string? ExpenseAccount
    {
        get => _expenseAccount;
        set => Set(ref _expenseAccount, value);
    }

    public bool IsActive
    {
        get => _isActive;
        set => Set(ref _isActive, value);
    }

    /// <summary>
    /// Setting each property here marks the row dirty, so IsDirty = false must remain the final
    /// assignment for a freshly loaded row to read as unmodified. Id is set without touching the
    /// flag.
    /// </summary>
    public static FundRow From(FundDto f) => new()
    {
        Id = f.Id,
        Code = f.Code,
        Label = f.Label,
        EmployeeRate = f.EmployeeRate,
        EmployeeAmount = f.EmployeeAmount,
        EmployerRate = f.EmployerRate,
        EmployerAmount = f.EmployerAmount,
        DeductibleFromTax = f.DeductibleFromTax,
        DeductibleCapPercent = f.DeductibleCapPercent,
        DeductedFromNet = f.DeductedFromNet,
        IsRetirement = f.IsRetirement,
        EmployeeAccount = f.EmployeeAccount,
        EmployerAccount = f.EmployerAccount,
        ExpenseAccount = f.ExpenseAccount,
        IsActive = f.IsActive,
        IsDirty = false,
    };

    /// <summary>
    /// Arguments are positional, so the order must match the SaveFundCommand constructor. Id is
    /// null while the row has never been saved.
    /// </summary>
    public SaveFundCommand ToCommand() => new(
        Id,
        Code,
        Label,
        EmployeeRate,
        EmployeeAmount,
        EmployerRate,
        EmployerAmount,
        DeductibleFromTax,
        DeductibleCapPercent,
        DeductedFromNet,
        IsRetirement,
        EmployeeAccount,
        EmployerAccount,
        ExpenseAccount,
        IsActive);
}
