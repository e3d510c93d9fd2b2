using QuadaNex.Application.Dto;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Wpf.ViewModels;

public sealed partial class PayslipListViewModel
{
    /// <summary>
    /// Seuls les bulletins validés ou payés partent par e-mail ; l'adresse du salarié est vérifiée
    /// à l'envoi (les salariés sans adresse sont listés à part).
    /// </summary>
    private static bool IsSendable(PayslipSummaryDto payslip) =>
        payslip.Status is PayslipStatus.Validated or PayslipStatus.Paid;
}
