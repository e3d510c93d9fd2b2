using QuadaNex.Application.Dto;

namespace QuadaNex.Client.Wpf.Models;

/// <summary>
/// Ligne affichée dans la bannière d'accueil pour choisir la société dont on saisit les éléments de paie.
/// </summary>
public sealed class CompanyChoiceItem
{
    /// <summary>
    /// isCurrent is fixed at construction and does not follow later company changes.
    /// </summary>
    public CompanyChoiceItem(CompanyDto company, bool isCurrent)
    {
        Company = company;
        IsCurrent = isCurrent;
    }

    public CompanyDto Company { get; }

    public string Code => Company.Code;

    public string Name => Company.Name;

    /// <summary>
    /// Null ICE number is shown as empty text.
    /// </summary>
    public string IceNumber => Company.IceNumber ?? string.Empty;

    public bool IsCurrent { get; }

    /// <summary>Signale visuellement la société actuellement ouverte.</summary>
    public string StatusLabel => IsCurrent ? "Ouvert" : string.Empty;
}
