using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Données transmises par la fiche d'un salarié ou d'un contrat : le moteur de paie
/// s'ouvre alors déjà renseigné, et un salaire calculé peut être enregistré sur la
/// fiche. Tout est optionnel : sans contexte, le simulateur démarre à vide.
/// </summary>
/// <param name="ProfileId">Profil RH pressélectionné, lorsqu'il est reconnu.</param>
/// <param name="CurrentSalary">Rémunération de référence.</param>
/// <param name="CanApply">La fiche appelante peut enregistrer le salaire calculé.</param>
/// <param name="HourlyPay">Contrat rémunéré à l'heure.</param>
public sealed record SalarySimulationSeed(
    string EmployeeName,
    ContractType Contract,
    PaymentFrequency Frequency,
    string? Regime,
    Guid? ProfileId,
    int Dependants,
    DateTime? HireDate,
    decimal CurrentSalary,
    bool CanApply = true,
    bool HourlyPay = false)
{
    /// <summary>Simulateur ouvert depuis la barre d'outils, sans contexte.</summary>
    public static SalarySimulationSeed Anonymous { get; } = new(
        string.Empty, ContractType.Permanent, PaymentFrequency.Monthly, null, null, 0, null, 0m, false);
}
