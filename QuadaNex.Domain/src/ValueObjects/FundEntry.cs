/*
 * Holds separate employee and employer decimal amounts for one fund identifier.
 */
namespace QuadaNex.Domain.ValueObjects;

public sealed record FundEntry(
    Guid FundId,
    decimal EmployeeAmount,
    decimal EmployerAmount
);
