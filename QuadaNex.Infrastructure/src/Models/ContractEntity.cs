/*
 * Holds one employment contract of an employee as plain settable properties with no checks;
 * EmployeeEntity.Contracts collects these rows.
 */
namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Table <c>Contract</c> — employment contract.
/// </summary>
public sealed class ContractEntity
{
    public Guid Id { get; set; }
    public Guid EmployeeId { get; set; }
    public int Type { get; set; }
    public DateTime StartDate { get; set; }
    /// <summary>
    /// Nullable, so the contract's end can stay open while StartDate is always set.
    /// </summary>
    public DateTime? EndDate { get; set; }
    public Guid ProfileId { get; set; }
    public int Frequency { get; set; }
    public string Regime { get; set; } = null!;
    public string? TerminationReason { get; set; }
    public bool HourlyPay { get; set; }
}
