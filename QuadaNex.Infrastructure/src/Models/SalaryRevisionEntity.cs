namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Table <c>SalaryRevision</c> — dated base-salary revision of an employee.
/// </summary>
public sealed class SalaryRevisionEntity
{
    public Guid Id { get; set; }
    public Guid EmployeeId { get; set; }
    /// <summary>
    /// A salary revision applies from EffectiveFrom, and an employee can have several dated rows.
    /// </summary>
    public DateTime EffectiveFrom { get; set; }
    public decimal BaseSalary { get; set; }
    public string? Reason { get; set; }
}
