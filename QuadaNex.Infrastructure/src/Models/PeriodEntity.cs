namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Table <c>Period</c> — pay period of an exercice.
/// </summary>
public sealed class PeriodEntity
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public Guid ExerciceId { get; set; }
    public int Year { get; set; }
    public int Month { get; set; }
    /// <summary>
    /// Sequence tells apart several periods that fall in the same Year and Month.
    /// </summary>
    public int Sequence { get; set; }
    public int Status { get; set; }
}
