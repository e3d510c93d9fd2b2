/*
 * Defines a company's payroll earning as a validated aggregate that can be created, reloaded or
 * edited. The constructor, Restore and Update all funnel their arguments through Apply, so every
 * path enforces the same rules on code, label, enums, percentage and amounts. Update additionally
 * calls MarkUpdated once the values are accepted. ToInput turns the stored settings plus a
 * caller-supplied amount into an EarningInput for payroll calculation.
 */
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Domain.Entities;

/// <summary>
/// Référentiel des rubriques de paie d'une société : codes, libellés, traitement social et
/// fiscal (plafond de dispense), base d'ancienneté, compte comptable et code EDI.
/// </summary>
public sealed class Earning : CompanyScopedAggregateRoot
{
    /// <summary>Longueur maximale du code.</summary>
    public const int MaxCodeLength = 30;

    public string Code { get; private set; } = string.Empty;
    public string Label { get; private set; } = string.Empty;
    public EarningKind Kind { get; private set; }
    /// <summary>
    /// Optional; when set, Apply accepts only values from 0 to 1000 inclusive, while null passes
    /// unchecked.
    /// </summary>
    public decimal? PercentOfBase { get; private set; }

    /// <summary>Montant par défaut de la rubrique.</summary>
    public decimal DefaultAmount { get; private set; }

    /// <summary>Si la rubrique est proratisée.</summary>
    public bool Prorata { get; private set; }

    public TaxRegime IncomeTax { get; private set; }
    /// <summary>
    /// Never negative once Apply has run; the same holds for CnssExemptCap and DefaultAmount.
    /// </summary>
    public decimal IncomeTaxExemptCap { get; private set; }
    public TaxRegime Cnss { get; private set; }
    public decimal CnssExemptCap { get; private set; }

    /// <summary>Si elle entre dans la base de l'indemnité d'ancienneté.</summary>
    public bool InSeniorityBase { get; private set; }

    /// <summary>
    /// Stored trimmed, or null when the given text is blank, so callers never see whitespace-only
    /// values.
    /// </summary>
    public string? AccountingAccount { get; private set; }
    public string? EdiCode { get; private set; }
    public bool IsActive { get; private set; }

    /// <summary>
    /// Builds an instance without calling Apply, so properties keep their initial defaults (empty
    /// strings, zero, false).
    /// </summary>
    private Earning() { }

    public Earning(
        Guid companyId,
        string code,
        string label,
        EarningKind kind,
        decimal? percentOfBase,
        decimal defaultAmount,
        bool prorata,
        TaxRegime incomeTax,
        decimal incomeTaxExemptCap,
        TaxRegime cnss,
        decimal cnssExemptCap,
        bool inSeniorityBase,
        string? accountingAccount,
        string? ediCode,
        bool isActive)
        : base(companyId)
    {
        Apply(code, label, kind, percentOfBase, defaultAmount, prorata,
            incomeTax, incomeTaxExemptCap, cnss, cnssExemptCap,
            inSeniorityBase, accountingAccount, ediCode, isActive);
    }

    public static Earning Restore(
        Guid id,
        Guid companyId,
        string code,
        string label,
        EarningKind kind,
        decimal? percentOfBase,
        decimal defaultAmount,
        bool prorata,
        TaxRegime incomeTax,
        decimal incomeTaxExemptCap,
        TaxRegime cnss,
        decimal cnssExemptCap,
        bool inSeniorityBase,
        string? accountingAccount,
        string? ediCode,
        bool isActive)
    {
        // Goes through the public constructor so reloaded data is revalidated and normalised, then
        // sets Id to the given value.
        return new Earning(
            companyId,
            code,
            label,
            kind,
            percentOfBase,
            defaultAmount,
            prorata,
            incomeTax,
            incomeTaxExemptCap,
            cnss,
            cnssExemptCap,
            inSeniorityBase,
            accountingAccount,
            ediCode,
            isActive)
        {
            Id = id,
        };
    }

    public void Update(
        string code,
        string label,
        EarningKind kind,
        decimal? percentOfBase,
        decimal defaultAmount,
        bool prorata,
        TaxRegime incomeTax,
        decimal incomeTaxExemptCap,
        TaxRegime cnss,
        decimal cnssExemptCap,
        bool inSeniorityBase,
        string? accountingAccount,
        string? ediCode,
        bool isActive)
    {
        // Apply checks everything before assigning anything, so a rejected update throws and
        // leaves the earning unchanged.
        Apply(code, label, kind, percentOfBase, defaultAmount, prorata,
            incomeTax, incomeTaxExemptCap, cnss, cnssExemptCap,
            inSeniorityBase, accountingAccount, ediCode, isActive);
        // Reached only when Apply did not throw.
        MarkUpdated();
    }

    /// <summary>
    /// Projette la rubrique en ligne de calcul pour un montant donné. Les avantages en nature
    /// sont exclus du brut imposable.
    /// </summary>
    public EarningInput ToInput(decimal amount)
    {
        // The amount comes from the caller; DefaultAmount, AccountingAccount, EdiCode and IsActive
        // are not carried into the input.
        return new EarningInput(
            Id,
            Code,
            Label,
            Kind,
            amount,
            PercentOfBase,
            Prorata,
            IncomeTax,
            IncomeTaxExemptCap,
            Cnss,
            CnssExemptCap,
            InSeniorityBase,
            InNetPay: Kind != EarningKind.BenefitInKind);
    }

    private void Apply(
        string code,
        string label,
        EarningKind kind,
        decimal? percentOfBase,
        decimal defaultAmount,
        bool prorata,
        TaxRegime incomeTax,
        decimal incomeTaxExemptCap,
        TaxRegime cnss,
        decimal cnssExemptCap,
        bool inSeniorityBase,
        string? accountingAccount,
        string? ediCode,
        bool isActive)
    {
        // Length is measured after trimming, so "  PRIME  " counts as 5 characters.
        if (string.IsNullOrWhiteSpace(code) || code.Trim().Length > MaxCodeLength)
        {
            throw new DomainException($"The earning code is required ({MaxCodeLength} characters maximum).");
        }

        if (string.IsNullOrWhiteSpace(label))
        {
            throw new DomainException("The earning label is required.");
        }

        // Enum.IsDefined rejects integers cast to the enum types that match no declared member.
        if (!Enum.IsDefined(kind) || !Enum.IsDefined(incomeTax) || !Enum.IsDefined(cnss))
        {
            throw new DomainException("The earning kind or tax regime is invalid.");
        }

        // The property pattern is false for null, so a missing percentage is allowed.
        if (percentOfBase is < 0 or > 1000)
        {
            throw new DomainException("The percentage is invalid.");
        }

        if (defaultAmount < 0 || incomeTaxExemptCap < 0 || cnssExemptCap < 0)
        {
            throw new DomainException("Amounts cannot be negative.");
        }

        // Codes are stored trimmed and upper-cased with invariant culture, for example " prime-01
        // " becomes "PRIME-01".
        Code = code.Trim().ToUpperInvariant();
        Label = label.Trim();
        Kind = kind;
        PercentOfBase = percentOfBase;
        DefaultAmount = defaultAmount;
        Prorata = prorata;
        IncomeTax = incomeTax;
        IncomeTaxExemptCap = incomeTaxExemptCap;
        Cnss = cnss;
        CnssExemptCap = cnssExemptCap;
        InSeniorityBase = inSeniorityBase;
        AccountingAccount = string.IsNullOrWhiteSpace(accountingAccount) ? null : accountingAccount.Trim();
        EdiCode = string.IsNullOrWhiteSpace(ediCode) ? null : ediCode.Trim();
        IsActive = isActive;
    }
}
