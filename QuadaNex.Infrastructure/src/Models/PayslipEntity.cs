/*
 * Holds one payslip of an employee for a period, keyed by company, employee and period, with its
 * number, status and JSON inputs. Every computed pay amount is kept as a stored decimal beside
 * audit fields and the child lines. The class only stores these values; nothing in it computes the
 * totals or checks that they agree.
 */
namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Table <c>Payslip</c> — payslip of an employee for a period, with its inputs, the legal
/// parameters used, the totals, the result lines and a JSON snapshot.
/// </summary>
public sealed class PayslipEntity
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string Number { get; set; } = null!;
    public Guid EmployeeId { get; set; }
    public Guid PeriodId { get; set; }
    public Guid? ProfileId { get; set; }
    public int Fortnight { get; set; }
    public int Status { get; set; }
    public bool IsLegacy { get; set; }
    public string? InputsJson { get; set; }
    /// <summary>
    /// Both are nullable, so a payslip can exist with no legal parameters recorded.
    /// </summary>
    public Guid? LegalParametersId { get; set; }
    public int? LegalParametersStatus { get; set; }
    public DateTime? ValidatedAt { get; set; }
    public string? ValidatedBy { get; set; }
    public decimal LoanDeduction { get; set; }
    /// <summary>
    /// The amounts from PaidDays to TotalDeductions are non-nullable decimals, so on a new instance
    /// they read zero rather than missing; HasResult is a separate flag beside them.
    /// </summary>
    public bool HasResult { get; set; }
    public decimal PaidDays { get; set; }
    public decimal BaseSalary { get; set; }
    public decimal OvertimeAmount { get; set; }
    public decimal SeniorityAmount { get; set; }
    public decimal EarningsAmount { get; set; }
    public decimal GrossSalary { get; set; }
    public decimal CnssBase { get; set; }
    public decimal CnssCeilinged { get; set; }
    public decimal CnssEmployee { get; set; }
    public decimal AmoEmployee { get; set; }
    public decimal TaxableGross { get; set; }
    public decimal ProfessionalExpenses { get; set; }
    public decimal ExpenseBase { get; set; }
    public decimal NetTaxable { get; set; }
    public decimal IncomeTax { get; set; }
    public decimal Css { get; set; }
    public decimal FundsEmployee { get; set; }
    public decimal Advance { get; set; }
    public decimal NetBeforeRounding { get; set; }
    public decimal Rounding { get; set; }
    public decimal NetSalary { get; set; }
    public decimal EmployerContributions { get; set; }
    public decimal TotalDeductions { get; set; }
    /// <summary>
    /// SnapshotJson stays null until the payslip has a result; the column is optional.
    /// </summary>
    public string SnapshotJson { get; set; } = null!;
    public byte[]? Etag { get; set; }

    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public string? CreatedBy { get; set; }
    public string? UpdatedBy { get; set; }

    /// <summary>
    /// Starts empty on a new instance; each line links to its payslip through PayslipId.
    /// </summary>
    public List<PayslipLineEntity> Lines { get; set; } = [];
}
