using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Client.Wpf.Models;

/// <summary>
/// Une ligne de salaire dans l'éditeur de dossier.
/// </summary>
/// <remarks>
/// <para>
/// Une ligne neuve n'a pas encore de date : elle est pré-remplie à
/// aujourd'hui plutôt que laissée vide.
/// </para>
/// </remarks>
public sealed class SalaryRow
{
    public Guid Id { get; set; }
    /// <summary>
    /// New rows start at today's date. The value can still be cleared in the grid, and ToRevision
    /// then throws.
    /// </summary>
    public DateTime? EffectiveFrom { get; set; } = DateTime.Today;
    public decimal BaseSalary { get; set; }
    public string? Reason { get; set; }

    public static SalaryRow From(SalaryRevision s) => new()
    {
        Id = s.Id,
        EffectiveFrom = s.EffectiveFrom,
        BaseSalary = s.BaseSalary,
        Reason = s.Reason,
    };

    /// <exception cref="InvalidOperationException">
    /// La ligne n'a pas de date d'effet.
    /// </exception>
    public SalaryRevision ToRevision() => new(
        Id,
        EffectiveFrom ?? throw new InvalidOperationException("Chaque salaire a une date d'effet."),
        BaseSalary,
        Reason);
}
