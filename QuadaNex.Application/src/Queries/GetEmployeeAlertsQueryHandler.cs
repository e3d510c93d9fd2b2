/*
 * Answers the employee alerts query by passing the query's date, the repositories and the company
 * scope to the shared alert computation, so the handler adds no logic of its own.
 */
using QuadaNex.Application.Alerts;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Queries;

/// <summary>
/// The dashboard's employee alerts as of the query's date, computed from the register.
/// </summary>
public sealed class GetEmployeeAlertsQueryHandler(
    IEmployeeRepository employees,
    IAbsenceRepository absences,
    ILegalParametersRepository legal,
    ICompanyRepository companies,
    ICompanyScopeProvider companyScope)
    : IHandler<GetEmployeeAlertsQuery, IReadOnlyList<EmployeeAlertDto>>
{
    /// <summary>
    /// The date comes from the query rather than the system clock, and the cancellation token is
    /// passed straight through.
    /// </summary>
    public Task<IReadOnlyList<EmployeeAlertDto>> HandleAsync(
        GetEmployeeAlertsQuery query, CancellationToken cancellationToken = default) =>
        EmployeeAlertsSupport.ComputeAsync(
            query.Today, employees, absences, legal, companies, companyScope, cancellationToken);
}
