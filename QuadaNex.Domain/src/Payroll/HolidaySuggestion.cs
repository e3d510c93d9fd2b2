/*
 * Immutable value pairing a holiday label with its start and end dates.
 */
namespace QuadaNex.Domain.Payroll;

public sealed record HolidaySuggestion(string Label, DateTime StartDate, DateTime EndDate);
