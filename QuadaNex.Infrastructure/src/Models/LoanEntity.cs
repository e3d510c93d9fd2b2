namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Table <c>Loan</c> — company loan to an employee, repaid over a number of months.
/// </summary>
public sealed class LoanEntity
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public Guid EmployeeId { get; set; }
    public int Type { get; set; }
    public DateTime Date { get; set; }
    public decimal Amount { get; set; }
    public int Months { get; set; }
    /// <summary>
    /// StartDate can differ from Date, which records when the loan was made.
    /// </summary>
    public DateTime StartDate { get; set; }
    public bool IsAutomatic { get; set; }
    public string? Note { get; set; }
}
