using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Wpf.Models;

/// <summary>
/// Une absence, prête à afficher.
/// </summary>
/// <remarks>
/// <para>
/// L'enregistrement garde le DTO brut (<see cref="Dto"/>) : l'éditeur a
/// besoin des valeurs (<see cref="AbsenceDto.Type"/>,
/// <see cref="AbsenceDto.IsPaid"/>, <see cref="AbsenceDto.HalfDay"/>…)
/// alors que la grille n'a besoin que de ses étiquettes.
/// </para>
/// </remarks>
public sealed record AbsenceItem(AbsenceDto Dto)
{
    public string EmployeeName => Dto.EmployeeName;

    /// <summary>Initiales du salarié pour la pastille de la grille.</summary>
    public string Initials => QuadaNex.Client.Wpf.Models.Initials.Of(Dto.EmployeeName);

    /// <summary>Étiquette du type d'absence.</summary>
    public string TypeLabel => Texts.Label(Dto.Type);

    public DateTime StartDate => Dto.StartDate;

    public DateTime EndDate => Dto.EndDate;

    /// <summary>
    /// La période sous forme lisible : « 12/01/2026 », « du … au … »,
    /// ou — pour une demi-journée — la date suivie de la moitié.
    /// </summary>
    public string Period => Dto.StartDate == Dto.EndDate
        ? Dto.HalfDay == HalfDay.None
            ? $"{Dto.StartDate:dd/MM/yyyy}"
            : $"{Dto.StartDate:dd/MM/yyyy} ({Texts.Label(Dto.HalfDay).ToLowerInvariant()})"
        : $"du {Dto.StartDate:dd/MM/yyyy} au {Dto.EndDate:dd/MM/yyyy}";

    /// <summary>Nombre de jours calendaires couverts, bornes comprises.</summary>
    public int CalendarDays => (Dto.EndDate.Date - Dto.StartDate.Date).Days + 1;

    public bool IsPaid => Dto.IsPaid;

    /// <summary>
    /// Only these two labels exist, chosen from IsPaid.
    /// </summary>
    public string PayLabel => Dto.IsPaid ? "Payée" : "Non payée";

    public string Note => Dto.Note;
}
