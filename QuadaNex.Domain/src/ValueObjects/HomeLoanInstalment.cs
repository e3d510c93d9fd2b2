/*
 * One numbered schedule row, a dated payment split into interest and principal, with the remaining
 * balance.
 */
namespace QuadaNex.Domain.ValueObjects;

public sealed record HomeLoanInstalment(
    int Number,
    DateTime Date,
    decimal Payment,
    decimal Interest,
    decimal Principal,
    decimal Balance
);
