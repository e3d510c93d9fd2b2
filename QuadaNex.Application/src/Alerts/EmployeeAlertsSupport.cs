/*
 * Gathers the data the alert rules need from the repositories and passes it to
 * EmployeeAlertRules.Evaluate. The day defaults to the local date, with any time part dropped.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Alerts;

internal static class EmployeeAlertsSupport
{
    public static async Task<IReadOnlyList<EmployeeAlertDto>> ComputeAsync(
        DateTime? day,
        IEmployeeRepository employees,
        IAbsenceRepository absences,
        ILegalParametersRepository legal,
        ICompanyRepository companies,
        ICompanyScopeProvider companyScope,
        CancellationToken cancellationToken)
    {
        var today = (day ?? DateTime.Today).Date;
        var staff = await employees.ListAsync(true, null, cancellationToken);
        // The absence query gets a date one year before today, and only maternity absences are
        // kept.
        var maternity = (await absences.ListAsync(
                null, today.AddYears(-1), null, cancellationToken))
            .Where(a => a.Type == Domain.Enums.AbsenceType.Maternity).ToList();
        var legalParameters = await legal.GetApplicableAsync(today, cancellationToken);
        // The company of the current scope may be missing, in which case company accounts go
        // unchecked.
        var company = await companies.GetByIdAsync(companyScope.CurrentCompanyId, cancellationToken);

        return EmployeeAlertRules.Evaluate(today, staff, maternity, legalParameters?.Content, company);
    }
}
