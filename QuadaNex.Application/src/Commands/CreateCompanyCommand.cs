using QuadaNex.Domain.Enums;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Creates a company. Every field is optional - a company may be
/// registered before all its administrative information is known.
/// </summary>
public sealed record CreateCompanyCommand(
    string? Name,
    LegalStatus? LegalStatus,
    string? IceNumber,
    string? RcNumber,
    string? IfNumber,
    string? TpNumber,
    string? CnssNumber,
    decimal? Capital,
    BankAccount? BankAccount,
    string? Mobile,
    string? Phone,
    string? Fax,
    string? Email,
    string? LogoPath,
    Address? Address);
