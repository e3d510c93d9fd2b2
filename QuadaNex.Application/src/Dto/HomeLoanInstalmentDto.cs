/*
 * Copies one instalment of a home loan repayment schedule into a transport record, field by field,
 * with no calculation.
 */
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Application.Dto;

public sealed record HomeLoanInstalmentDto(int Number, DateTime Date,
    decimal Payment, decimal Interest, decimal Principal, decimal Balance)
{
    public static HomeLoanInstalmentDto FromValue(HomeLoanInstalment i) =>
        new(i.Number, i.Date, i.Payment, i.Interest, i.Principal, i.Balance);
}
