/*
 * Immutable value-equal record holding a date and an optional, nullable reason.
 */
namespace QuadaNex.Api.Requests;

public sealed record TerminateEmployeeRequest(DateTime Date, string? Reason);
