/*
 * Describes one fund in a company's catalog. For both employee and employer it holds a rate and a
 * fixed amount, then tax-deduction settings, optional accounting accounts and an active flag.
 */
namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Table <c>Fund</c> — fund catalog.
/// </summary>
public sealed class FundEntity
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string Code { get; set; } = null!;
    public string Label { get; set; } = null!;
    public decimal EmployeeRate { get; set; }
    public decimal EmployeeAmount { get; set; }
    public decimal EmployerRate { get; set; }
    public decimal EmployerAmount { get; set; }
    public bool DeductibleFromTax { get; set; }
    /// <summary>
    /// Stored as given: nothing here keeps it within 0 to 100 or ties it to DeductibleFromTax.
    /// </summary>
    public decimal DeductibleCapPercent { get; set; }
    public bool DeductedFromNet { get; set; }
    public bool IsRetirement { get; set; }
    public string? EmployeeAccount { get; set; }
    public string? EmployerAccount { get; set; }
    public string? ExpenseAccount { get; set; }
    public bool IsActive { get; set; }
}
