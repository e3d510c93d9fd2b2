/*
 * Immutable record of one month's withheld tax and its payment, where Id and the payment details
 * may be null.
 */
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Dto;

public sealed record IncomeTaxPaymentDto(
    Guid? Id,
    Guid ExerciceId,
    int Month,
    int Year,
    decimal Withheld,
    DateTime? PaymentDate,
    decimal Principal,
    decimal Penalty,
    decimal Surcharge,
    PaymentMethod? Method,
    string? ReceiptNumber)
{
    /// <summary>
    /// Recomputed on each read and leaves out Withheld, so 100 + 5 + 2 gives 107.
    /// </summary>
    public decimal Total => Principal + Penalty + Surcharge;
}
