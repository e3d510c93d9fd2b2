/*
 * Records the terms of an employee's home loan: principal, annual rate, number of months and first
 * due date; no repayment schedule is computed here.
 */
namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Table <c>HomeLoan</c> — home-loan deduction of an employee.
/// </summary>
public sealed class HomeLoanEntity
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public Guid EmployeeId { get; set; }
    public int Type { get; set; }
    public decimal Principal { get; set; }
    public decimal AnnualRate { get; set; }
    public int Months { get; set; }
    public DateTime FirstDueDate { get; set; }
    public string? Lender { get; set; }
    public string? Note { get; set; }
}
