/*
 * Opening leave balance from a date, in decimal days so fractional days fit.
 */
namespace QuadaNex.Domain.ValueObjects;

public sealed record LeaveOpening(
    DateTime From,
    decimal Days
);
