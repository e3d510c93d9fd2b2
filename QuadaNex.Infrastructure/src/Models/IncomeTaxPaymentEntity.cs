namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Table <c>IncomeTaxPayment</c> — one monthly income tax payment within a fiscal year,
/// identified by <see cref="Month"/> within <c>(CompanyId, ExerciceId)</c>.
/// </summary>
public sealed class IncomeTaxPaymentEntity
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public Guid ExerciceId { get; set; }
    /// <summary>
    /// Month, together with CompanyId and ExerciceId, identifies one payment.
    /// </summary>
    public int Month { get; set; }
    public DateTime PaymentDate { get; set; }
    public decimal Principal { get; set; }
    /// <summary>
    /// Penalty and Surcharge are kept apart from Principal rather than added into it.
    /// </summary>
    public decimal Penalty { get; set; }
    public decimal Surcharge { get; set; }
    public int Method { get; set; }
    public string? ReceiptNumber { get; set; }
}
