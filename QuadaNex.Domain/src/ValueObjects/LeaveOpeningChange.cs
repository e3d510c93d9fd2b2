/*
 * Wraps one LeaveOpening, and record equality compares that opening by value.
 */
namespace QuadaNex.Domain.ValueObjects;

public sealed record LeaveOpeningChange(LeaveOpening Opening);
