using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;
using Money = QuadaNex.Domain.Payroll.Money;

namespace QuadaNex.Domain.Entities;

/// <summary>
/// A payment the company has made to the tax administration towards a year's
/// income tax. One row is one payment, keyed to the exercice it is towards and
/// the month of the instalment it belongs to.
/// </summary>
public sealed class IncomeTaxPayment : CompanyScopedAggregateRoot
{
    public const int MaxReceiptLength = 50;

    /// <summary>The exercice whose tax these payments are towards.</summary>
    public Guid ExerciceId { get; private set; }

    /// <summary>The month of the instalment the payment belongs to, 1 to 12.</summary>
    public int Month { get; private set; }

    public DateTime PaymentDate { get; private set; }

    /// <summary>The amount paid against the instalment.</summary>
    public decimal Principal { get; private set; }

    /// <summary>A penalty settled with the payment.</summary>
    public decimal Penalty { get; private set; }

    /// <summary>A surcharge settled with the payment.</summary>
    public decimal Surcharge { get; private set; }

    public PaymentMethod Method { get; private set; }
    public string? ReceiptNumber { get; private set; }

    /// <summary>Principal plus the penalty and the surcharge: what left the account.</summary>
    public decimal Total => Principal + Penalty + Surcharge;

    // Default constructor for EF Core.
    private IncomeTaxPayment() { }

    public IncomeTaxPayment(
        Guid companyId,
        Guid exerciceId,
        int month,
        DateTime paymentDate,
        decimal principal,
        decimal penalty,
        decimal surcharge,
        PaymentMethod method,
        string? receiptNumber)
        : base(companyId)
    {
        // The exercice is fixed at creation; updates change everything else but never move a
        // payment to another year.
        if (exerciceId == Guid.Empty)
            throw new DomainException("The exercice is required.");

        ExerciceId = exerciceId;
        Apply(month, paymentDate, principal, penalty, surcharge, method, receiptNumber);
    }

    /// <summary>Restores a payment from a persisted row, keeping its identity.</summary>
    public static IncomeTaxPayment Restore(
        Guid id,
        Guid companyId,
        Guid exerciceId,
        int month,
        DateTime paymentDate,
        decimal principal,
        decimal penalty,
        decimal surcharge,
        PaymentMethod method,
        string? receiptNumber)
        => new(companyId, exerciceId, month, paymentDate, principal, penalty, surcharge, method, receiptNumber)
        {
            Id = id
        };

    /// <summary>Updates the payment, and the base-class audit stamping does the rest.</summary>
    public void Update(
        int month,
        DateTime paymentDate,
        decimal principal,
        decimal penalty,
        decimal surcharge,
        PaymentMethod method,
        string? receiptNumber)
    {
        Apply(month, paymentDate, principal, penalty, surcharge, method, receiptNumber);
        MarkUpdated();
    }

    private void Apply(
        int month,
        DateTime paymentDate,
        decimal principal,
        decimal penalty,
        decimal surcharge,
        PaymentMethod method,
        string? receiptNumber)
    {
        if (month is < 1 or > 12)
            throw new DomainException("The month must be between 1 and 12.");

        if (principal < 0 || penalty < 0 || surcharge < 0)
            throw new DomainException("The amounts of a payment cannot be negative.");

        // Each part may be zero, but at least one must be positive, so an all-zero payment is
        // refused.
        if (principal + penalty + surcharge <= 0)
            throw new DomainException("A payment needs an amount.");

        if (!Enum.IsDefined(method))
            throw new DomainException("The payment method is invalid.");

        // A blank receipt number is stored as null, and the 50-character limit applies after
        // trimming.
        var normalizedReceipt = string.IsNullOrWhiteSpace(receiptNumber) ? null : receiptNumber.Trim();

        if (normalizedReceipt is not null && normalizedReceipt.Length > MaxReceiptLength)
            throw new DomainException($"The receipt number is limited to {MaxReceiptLength} characters.");

        Month = month;
        PaymentDate = paymentDate.Date;
        // Amounts are rounded when stored, so Total sums already rounded parts and needs no
        // rounding of its own.
        Principal = Money.Round(principal);
        Penalty = Money.Round(penalty);
        Surcharge = Money.Round(surcharge);
        Method = method;
        ReceiptNumber = normalizedReceipt;
    }
}
