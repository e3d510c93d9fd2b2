/*
 * Pairs an earning identifier with a decimal amount, compared by value as a record.
 */
namespace QuadaNex.Domain.ValueObjects;

public sealed record EarningEntry(Guid EarningId, decimal Amount);
