namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Table <c>ExerciceBeneficiariesEntity</c> — the beneficiaries of a company for one
/// fiscal year, stored as JSON.
/// </summary>
public sealed class ExerciceBeneficiariesEntity
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public Guid ExerciceId { get; set; }
    /// <summary>
    /// Both JSON columns are optional: an empty list is stored as null.
    /// </summary>
    public string PlansJson { get; set; } = null!;
    public string StockOptionsJson { get; set; } = null!;
}
