namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Table <c>PublicHoliday</c> — jour férié d'un dossier, sur un ou plusieurs jours.
/// </summary>
public sealed class PublicHolidayEntity
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string Label { get; set; } = null!;
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}
