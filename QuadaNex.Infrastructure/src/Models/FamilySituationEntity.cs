namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Table <c>FamilySituation</c> — one dated household situation of an employee.
/// </summary>
public sealed class FamilySituationEntity
{
    public Guid Id { get; set; }
    public Guid EmployeeId { get; set; }
    /// <summary>
    /// Each row holds one situation starting on EffectiveFrom, and an employee can have several
    /// dated rows.
    /// </summary>
    public DateTime EffectiveFrom { get; set; }
    public int MaritalStatus { get; set; }
    public int Children { get; set; }
    public int Dependants { get; set; }
}
