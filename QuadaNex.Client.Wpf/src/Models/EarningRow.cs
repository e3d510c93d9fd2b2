/*
 * Holds one payroll element as an editable grid row. From copies an EarningDto into the
 * properties, and ToCommand packs the current values into a SaveEarningCommand. Every setter goes
 * through the Set helper of EditableRow, which raises PropertyChanged and marks the row dirty only
 * when the value really changes, so the grid can tell edited rows from untouched ones.
 */
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Wpf.Models;

/// <summary>
/// Ligne de la grille des éléments de paie : un <see cref="EarningDto"/>
/// aplati — imposition, plafond d'exonération, cotisation sociale,
/// assiette d'ancienneté, activité.
/// </summary>
public sealed class EarningRow : EditableRow
{
    /// <summary>
    /// Text fields start empty, and their setters turn null into an empty string, so Code and Label
    /// are never null.
    /// </summary>
    private string _code = string.Empty;
    private string _label = string.Empty;
    /// <summary>
    /// A new element starts as an indemnity and active. Every other flag starts false and
    /// every cap starts at zero.
    /// </summary>
    private EarningKind _kind = EarningKind.Indemnity;
    /// <summary>
    /// Null means no percentage is set, which stays distinct from a percentage of zero.
    /// </summary>
    private decimal? _percentOfBase;
    private decimal _defaultAmount;
    private bool _prorata;
    private TaxRegime _incomeTax;
    private decimal _incomeTaxExemptCap;
    private TaxRegime _cnss;
    private decimal _cnssExemptCap;
    private bool _inSeniorityBase;
    private string? _accountingAccount;
    private string? _ediCode;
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

    public EarningKind Kind
    {
        get => _kind;
        set => Set(ref _kind, value);
    }

    public decimal? PercentOfBase
    {
        get => _percentOfBase;
        set => Set(ref _percentOfBase, value);
    }

    public decimal DefaultAmount
    {
        get => _defaultAmount;
        set => Set(ref _defaultAmount, value);
    }

    public bool Prorata
    {
        get => _prorata;
        set => Set(ref _prorata, value);
    }

    public TaxRegime IncomeTax
    {
        get => _incomeTax;
        set => Set(ref _incomeTax, value);
    }

    public decimal IncomeTaxExemptCap
    {
        get => _incomeTaxExemptCap;
        set => Set(ref _incomeTaxExemptCap, value);
    }

    public TaxRegime Cnss
    {
        get => _cnss;
        set => Set(ref _cnss, value);
    }

    public decimal CnssExemptCap
    {
        get => _cnssExemptCap;
        set => Set(ref _cnssExemptCap, value);
    }

    public bool InSeniorityBase
    {
        get => _inSeniorityBase;
        set => Set(ref _inSeniorityBase, value);
    }

    /// <summary>
    /// The optional codes pass through unchanged, with no trimming and no blank-to-null conversion.
    /// </summary>
    public string? AccountingAccount
    {
        get => _accountingAccount;
        set => Set(ref _accountingAccount, value);
    }

    public string? EdiCode
    {
        get => _ediCode;
        set => Set(ref _ediCode, value);
    }

    public bool IsActive
    {
        get => _isActive;
        set => Set(ref _isActive, value);
    }

    /// <summary>
    /// The initializer runs each setter, and every changed value marks the row dirty, so IsDirty =
    /// false must stay the last assignment; moving it up would leave freshly loaded rows flagged as
    /// modified. Setting Id does not touch the flag.
    /// </summary>
    public static EarningRow From(EarningDto e) => new()
    {
        Id = e.Id,
        Code = e.Code,
        Label = e.Label,
        Kind = e.Kind,
        PercentOfBase = e.PercentOfBase,
        DefaultAmount = e.DefaultAmount,
        Prorata = e.Prorata,
        IncomeTax = e.IncomeTax,
        IncomeTaxExemptCap = e.IncomeTaxExemptCap,
        Cnss = e.Cnss,
        CnssExemptCap = e.CnssExemptCap,
        InSeniorityBase = e.InSeniorityBase,
        AccountingAccount = e.AccountingAccount,
        EdiCode = e.EdiCode,
        IsActive = e.IsActive,
        IsDirty = false,
    };

    /// <summary>
    /// Arguments are positional and must follow the SaveEarningCommand constructor order. Id is
    /// still null for a row that has never been saved.
    /// </summary>
    public SaveEarningCommand ToCommand() => new(
        Id,
        Code,
        Label,
        Kind,
        PercentOfBase,
        DefaultAmount,
        Prorata,
        IncomeTax,
        IncomeTaxExemptCap,
        Cnss,
        CnssExemptCap,
        InSeniorityBase,
        AccountingAccount,
        EdiCode,
        IsActive);
}
