using QuadaNex.Application.Dto;

namespace QuadaNex.Client.Wpf.Models;

/// <summary>
/// Un exercice comptable tel qu'il est affiché dans la liste : le
/// libellé, les bornes et un statut lisible.
/// </summary>
/// <remarks>
/// <para>
/// L'élément garde le DTO d'origine plutôt que de dupliquer chacun
/// de ses champs.
/// </para>
/// </remarks>
public sealed class ExerciceListItem
{
    /// <summary>
    /// Every other property reads through this DTO. A change to the DTO therefore shows up here,
    /// but no change notification is raised.
    /// </summary>
    public ExerciceListItem(ExerciceDto exercice)
    {
        Exercice = exercice;
    }

    /// <summary>
    /// L'exercice représenté.
    /// </summary>
    public ExerciceDto Exercice { get; }

    public Guid Id => Exercice.Id;

    public string Label => Exercice.Label;

    public DateTime StartDate => Exercice.StartDate;

    public DateTime EndDate => Exercice.EndDate;

    /// <summary>
    /// Drives StatusLabel. Any value other than true is labelled "Clôturé".
    /// </summary>
    public bool IsOpen => Exercice.IsOpen;

    /// <summary>
    /// Étiquette du statut : ouvert ou clôturé.
    /// </summary>
    public string StatusLabel => IsOpen ? "Ouvert" : "Clôturé";
}
