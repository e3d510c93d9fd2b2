/*
 * Describes one earning item of a company: how it is valued, whether it is prorated, and how it
 * counts for income tax and CNSS, each with its own exempt cap.
 */
namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Table <c>Earning</c>.
/// </summary>
public sealed class EarningEntity
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string Code { get; set; } = null!;
    public string Label { get; set; } = null!;
    public int Kind { get; set; }
    /// <summary>
    /// Nullable, unlike DefaultAmount, so a missing percentage stays distinct from a zero one.
    /// </summary>
    public decimal? PercentOfBase { get; set; }
    public decimal DefaultAmount { get; set; }
    public bool Prorata { get; set; }
    public int IncomeTax { get; set; }
    public decimal IncomeTaxExemptCap { get; set; }
    public int Cnss { get; set; }
    public decimal CnssExemptCap { get; set; }
    public bool InSeniorityBase { get; set; }
    public string? AccountingAccount { get; set; }
    public string? EdiCode { get; set; }
    public bool IsActive { get; set; }
}
