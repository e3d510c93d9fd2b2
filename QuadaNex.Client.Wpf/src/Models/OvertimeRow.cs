using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Client.Wpf.Models;

/// <summary>
/// Une ligne de la saisie des heures sup : un taux et un volume,
/// pour le mois affiché.
/// </summary>
public sealed class OvertimeRow
{
    /// <summary>
    /// Le taux de majoration, en pourcentage.
    /// </summary>
    public decimal Rate { get; set; } = 25m;

    /// <summary>
    /// Starts at zero hours. The 25% rate above is only the value a new line begins with.
    /// </summary>
    public decimal Hours { get; set; }

    public OvertimeEntry ToEntry() => new(Rate, Hours);
}
