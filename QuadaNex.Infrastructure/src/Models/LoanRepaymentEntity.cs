namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Table <c>LoanRepayment</c> — one loan repayment, manual or linked to a payslip.
/// </summary>
public sealed class LoanRepaymentEntity
{
    public Guid Id { get; set; }
    public Guid LoanId { get; set; }
    /// <summary>
    /// A null PayslipId marks a manual repayment that is not tied to a payslip.
    /// </summary>
    public Guid? PayslipId { get; set; }
    public DateTime Date { get; set; }
    public decimal Amount { get; set; }
}
