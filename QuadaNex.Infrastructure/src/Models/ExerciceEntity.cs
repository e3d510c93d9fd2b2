namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Table <c>Exercice</c> — exercice (année de paie) d'un dossier.
/// </summary>
public sealed class ExerciceEntity
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string Label { get; set; } = null!;
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }

    /// <summary>ExerciceStatus as int.</summary>
    public int Status { get; set; }
}
