/*
 * Immutable record describing one earning line, its amount or percentage of a base, and its
 * income-tax and Cnss treatment.
 */
using QuadaNex.Domain.Enums;

namespace QuadaNex.Domain.Payroll;

/// <summary>
/// PercentOfBase is nullable, so an earning may carry no percentage at all.
/// </summary>
public sealed record EarningInput(
    Guid Id,
    string Code,
    string Label,
    EarningKind Kind,
    decimal Amount,
    decimal? PercentOfBase,
    bool Prorata,
    TaxRegime IncomeTax,
    decimal IncomeTaxExemptCap,
    TaxRegime Cnss,
    decimal CnssExemptCap,
    bool InSeniorityBase,
    bool InNetPay);
