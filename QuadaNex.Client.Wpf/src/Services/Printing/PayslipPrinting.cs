/*
 * Produces payslip previews and emails payslips as PDF attachments. Both paths go through
 * DataAsync, which loads the employee and the payslip statement into the print dictionary.
 * Templates are chosen from the payslip model of the payslip's profile. Bulk sending writes each
 * PDF into a temporary folder created for that call, mails it, and removes the folder at the end,
 * collecting per-payslip outcomes instead of stopping at the first error.
 */
using Serilog;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Coordinators;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.Services.Mail;
using System.IO;

namespace QuadaNex.Client.Wpf.Services.Printing;

/// <summary>
/// Aperçu des bulletins et expédition par mail.
/// </summary>
internal static class PayslipPrinting
{
    /// <summary>
    /// Without email the document is only previewed. With email the preview carries a draft
    /// addressed to the employee, with subject and body filled in, no attachments and sendNow set
    /// to false.
    /// </summary>
    public static async Task PreviewAsync(IPrintCoordinator prints, IEmployeeService employees, IPayslipService payslips,
        IParametersService parameters, PayslipDto payslip, bool email = false)
    {
        string[] templates = PrintTemplates.PayslipTemplates(await ModelOfAsync(parameters, payslip));
        (EmployeeDto employee, Dictionary<string, object> data) = await DataAsync(prints, employees, payslips, payslip);
        string title = Title(payslip);
        if (!email)
        {
            await prints.PreviewAsync(title, data, templates);
            return;
        }
        await prints.PreviewAsync(title, data,
            new MailDraft(employee.Email, Subject(payslip), Body(employee, payslip), []), sendNow: false, templates);
    }

    public static async Task<MailingResult> SendAsync(IPrintCoordinator prints, IEmployeeService employees,
        IPayslipService payslips, IParametersService parameters, IMailService mail,
        IEnumerable<PayslipSummaryDto> summaries)
    {
        // Profiles are read once and indexed by id, so each payslip's model is a dictionary
        // lookup. ToDictionary throws if two profiles share an id.
        IReadOnlyList<ProfileDto> profiles = await parameters.GetProfilesAsync();
        Dictionary<Guid, string> models = profiles.ToDictionary(x => x.Id, x => x.PayslipModel);
        // A new Guid-named folder per call keeps separate sends from sharing or overwriting each
        // other's PDF files.
        string folder = Path.Combine(Path.GetTempPath(), "QuadaNex", "bulletins", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        List<string> withoutAddress = [], failed = [];
        int sent = 0;
        try
        {
            foreach (PayslipSummaryDto summary in summaries)
            {
                try
                {
                    PayslipDto payslip = await payslips.GetPayslipAsync(summary.Id)
                        ?? throw new InvalidOperationException("Le bulletin n'existe plus.");
                    (EmployeeDto employee, Dictionary<string, object> data) = await DataAsync(prints, employees, payslips, payslip);
                    // A payslip whose employee has no usable address is recorded by full name and
                    // never exported. Its data has already been loaded by this point.
                    if (string.IsNullOrWhiteSpace(employee.Email))
                    {
                        withoutAddress.Add(employee.FullName);
                        continue;
                    }
                    string pdf = Path.Combine(folder, "Bulletin-" + payslip.Number + ".pdf");
                    // A payslip without a profile, or with a profile absent from the dictionary,
                    // passes a null model to PayslipTemplates.
                    await prints.ExportPdfAsync(Title(payslip), data, pdf,
                        PrintTemplates.PayslipTemplates(payslip.ProfileId is { } id ? models.GetValueOrDefault(id) : null));
                    await mail.SendAsync(new OutgoingMail([employee.Email], [], Subject(payslip), Body(employee, payslip), [pdf], CopyToSender: false));
                    sent++;
                }
                catch (Exception exception)
                {
                    // Any failure for one payslip, such as a deleted payslip, a missing employee,
                    // or an export or mail error, is logged and recorded with the innermost
                    // exception message. The loop then goes on to the next summary.
                    Log.Warning(exception, "Envoi du bulletin {Number} échoué", summary.Number);
                    failed.Add(summary.EmployeeName + " : " + exception.GetBaseException().Message);
                }
            }
        }
        finally
        {
            // Cleanup runs even when the loop throws. An IOException during deletion is ignored,
            // but other exception types still propagate.
            try { Directory.Delete(folder, recursive: true); } catch (IOException) { }
        }
        return new MailingResult(sent, withoutAddress, failed);
    }

    private static async Task<(EmployeeDto Employee, Dictionary<string, object> Data)> DataAsync(IPrintCoordinator prints,
        IEmployeeService employees, IPayslipService payslips, PayslipDto payslip)
    {
        // The employee must exist. "Salarie" gets the employee data together with the type of the
        // last contract in the list, or null when there are no contracts.
        EmployeeDto employee = await employees.GetEmployeeAsync(payslip.EmployeeId)
            ?? throw new InvalidOperationException("Le salarié du bulletin est introuvable.");
        Dictionary<string, object> data = new()
        {
            ["Salarie"] = PrintData.Employee(employee, employee.Contracts.LastOrDefault()?.Type),
        };
        PrintData.Payslip(data, payslip, prints.Currency, await payslips.GetStatementAsync(payslip.Id));
        return (employee, data);
    }

    /// <summary>Le modèle de bulletin du profil d'un bulletin.</summary>
    private static async Task<string?> ModelOfAsync(IParametersService parameters, PayslipDto payslip) =>
        payslip.ProfileId is not { } id ? null
        : (await parameters.GetProfilesAsync()).FirstOrDefault(x => x.Id == id)?.PayslipModel;

    private static string Title(PayslipDto payslip) => "Bulletin de paie " + payslip.Number;
    private static string Subject(PayslipDto payslip) => "Votre bulletin de paie : " + payslip.PeriodLabel;

    /// <summary>
    /// The parts are joined with Environment.NewLine, so each empty string becomes a blank line
    /// between paragraphs.
    /// </summary>
    private static string Body(EmployeeDto employee, PayslipDto payslip) => string.Join(Environment.NewLine,
        "Bonjour " + employee.FirstName + ",",
        "",
        "Veuillez trouver ci-joint votre bulletin de paie de la période " + payslip.PeriodLabel + ".",
        "Ce message est confidentiel : il ne concerne que vous.",
        "",
        "Cordialement.");
}
