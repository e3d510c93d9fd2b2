/*
 * Mutable editor copy of an employment contract. From copies every field of a Contract into
 * settable properties the editor can bind to, and ToContract builds a new Contract from whatever
 * the user left, so edits only reach a contract through that second call.
 */
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Client.Wpf.Models;

/// <summary>
/// Un contrat dans l'éditeur de dossier.
/// </summary>
public sealed class ContractRow
{
    public Guid Id { get; set; }
    public ContractType Type { get; set; } = ContractType.Permanent;
    public DateTime? StartDate { get; set; } = DateTime.Today;
    public DateTime? EndDate { get; set; }
    public Guid ProfileId { get; set; }

    public PaymentFrequency Frequency { get; set; } = PaymentFrequency.Monthly;

    public string Regime { get; set; } = "DEFAULT";

    public bool HourlyPay { get; set; }

    /// <summary>Le motif posé par la sortie du salarié, gardé tel quel.</summary>
    public string? TerminationReason { get; set; }

    public static ContractRow From(Contract c) => new()
    {
        Id = c.Id,
        Type = c.Type,
        StartDate = c.StartDate,
        EndDate = c.EndDate,
        ProfileId = c.ProfileId,
        Frequency = c.Frequency,
        Regime = c.Regime,
        HourlyPay = c.HourlyPay,
        TerminationReason = c.TerminationReason,
    };

    /// <summary>
    /// Arguments are positional, so their order must match the Contract constructor. A missing
    /// start date throws instead of building, and a blank regime falls back to "DEFAULT" while any
    /// other value is trimmed, so " X " becomes "X".
    /// </summary>
    public Contract ToContract() => new(
        Id,
        Type,
        StartDate ?? throw new InvalidOperationException("Chaque contrat a une date de début."),
        EndDate,
        ProfileId,
        Frequency,
        string.IsNullOrWhiteSpace(Regime) ? "DEFAULT" : Regime.Trim(),
        TerminationReason,
        HourlyPay);
}
