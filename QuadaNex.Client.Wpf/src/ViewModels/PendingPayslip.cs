using QuadaNex.Application.Dto;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>
/// Bulletin « en préparation ».
/// </summary>
public sealed record PendingPayslip(PayslipSummaryDto Payslip)
{
    /// <summary>Numéro du bulletin.</summary>
    public string Number => Payslip.Number;

    /// <summary>Nom complet du salarié.</summary>
    public string EmployeeName => Payslip.EmployeeName;

    /// <summary>Montant net à payer, formaté.</summary>
    public string Net =>
        Payslip.NetSalary is { } net ? $"{net:N2}" : "—";

    /// <summary>Libellé du statut de préparation.</summary>
    public string StatusLabel =>
        Payslip.Status != QuadaNex.Domain.Enums.PayslipStatus.Draft ? "À valider" : "À calculer";
}
