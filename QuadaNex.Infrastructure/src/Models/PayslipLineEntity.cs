/*
 * Holds one result line of a payslip, placed by Order, with its base, rate, employee and employer
 * amounts stored as given.
 */
namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Table <c>PayslipLine</c> — one payslip result line with its taxability flags.
/// </summary>
public sealed class PayslipLineEntity
{
    public Guid Id { get; set; }
    public Guid PayslipId { get; set; }
    public int Order { get; set; }
    public string Code { get; set; } = null!;
    public string Label { get; set; } = null!;
    public int Category { get; set; }
    public decimal Base { get; set; }
    public decimal Rate { get; set; }
    public decimal EmployeeAmount { get; set; }
    public decimal EmployerAmount { get; set; }
    /// <summary>
    /// The two flags are independent, so a line can be taxable for income tax and not for CNSS, or
    /// the reverse.
    /// </summary>
    public bool TaxableForIncomeTax { get; set; }
    public bool TaxableForCnss { get; set; }
}
