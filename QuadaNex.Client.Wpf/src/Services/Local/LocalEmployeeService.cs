/*
 * Forwards employee reads, paging, tags, alerts, imports, saves, salary simulation, termination
 * and deletion to the application handlers. Each call sends one query or command to the inherited
 * HandleAsync, along with the caller's cancellation token. Parameters are packed into the request
 * records without checks, and the only defaults are the optional ones in the signatures.
 * Filtering, paging bounds and validation are therefore whatever the handlers make of the values.
 */
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Client.Wpf.Services.Interfaces;

namespace QuadaNex.Client.Wpf.Services.Local;

/// <summary>Employés en local via les handlers CQRS.</summary>
internal sealed class LocalEmployeeService(IHandlerInvoker invoker)
    : LocalServiceBase(invoker), IEmployeeService
{
    /// <summary>
    /// With the defaults, text null and activeOnly false go into GetEmployeesQuery exactly as
    /// given; what a null text selects is left to the handler.
    /// </summary>
    public Task<IReadOnlyList<EmployeeSummaryDto>> GetEmployeesAsync(
        string? text = null, bool activeOnly = false, CancellationToken cancellationToken = default)
        => HandleAsync<GetEmployeesQuery, IReadOnlyList<EmployeeSummaryDto>>(
            new GetEmployeesQuery(text, activeOnly), cancellationToken);

    /// <summary>
    /// skip and take are forwarded as given. For example, skip 40 with take 20 asks for rows 41 to
    /// 60, and the PagedResult comes back untouched.
    /// </summary>
    public Task<PagedResult<EmployeeSummaryDto>> GetEmployeesPageAsync(
        string? text, bool activeOnly, int skip, int take, string? tag = null,
        CancellationToken cancellationToken = default)
        => HandleAsync<GetEmployeesPageQuery, PagedResult<EmployeeSummaryDto>>(
            new GetEmployeesPageQuery(text, activeOnly, skip, take, tag), cancellationToken);

    public Task<IReadOnlyList<string>> GetTagsAsync(CancellationToken cancellationToken = default)
        => HandleAsync<GetEmployeeTagsQuery, IReadOnlyList<string>>(
            new GetEmployeeTagsQuery(), cancellationToken);

    public Task<EmployeeAlertPageDto> GetAlertsPageAsync(
        EmployeeAlertKind? kind, string? text, int skip, int take,
        CancellationToken cancellationToken = default)
        => HandleAsync<GetEmployeeAlertsPageQuery, EmployeeAlertPageDto>(
            new GetEmployeeAlertsPageQuery(kind, text, skip, take), cancellationToken);

    /// <summary>
    /// The target-typed new() builds a GetEmployeeAlertsQuery with its parameterless constructor,
    /// inferred from the first HandleAsync type argument. Changing that argument changes which
    /// request type is built.
    /// </summary>
    public Task<IReadOnlyList<EmployeeAlertDto>> GetAlertsAsync(CancellationToken cancellationToken = default)
        => HandleAsync<GetEmployeeAlertsQuery, IReadOnlyList<EmployeeAlertDto>>(new(), cancellationToken);

    /// <summary>
    /// TResult is EmployeeDto?, so a null result from the handler passes straight through to the
    /// caller.
    /// </summary>
    public Task<EmployeeDto?> GetEmployeeAsync(Guid id, CancellationToken cancellationToken = default)
        => HandleAsync<GetEmployeeQuery, EmployeeDto?>(new GetEmployeeQuery(id), cancellationToken);

    public Task<ImportEmployeesResultDto> ImportAsync(
        IReadOnlyList<EmployeeImportRow> rows, CancellationToken cancellationToken = default)
        => HandleAsync<ImportEmployeesCommand, ImportEmployeesResultDto>(
            new ImportEmployeesCommand(rows), cancellationToken);

    public Task<EmployeeDto> SaveAsync(
        SaveEmployeeCommand command, CancellationToken cancellationToken = default)
        => HandleAsync<SaveEmployeeCommand, EmployeeDto>(command, cancellationToken);

    /// <summary>
    /// The caller builds the simulation query and it is passed straight through, unlike most reads
    /// here, which build their query from loose parameters.
    /// </summary>
    public Task<SalarySimulationDto> SimulateSalaryAsync(
        SimulateSalaryQuery query, CancellationToken cancellationToken = default)
        => HandleAsync<SimulateSalaryQuery, SalarySimulationDto>(query, cancellationToken);

    public Task<ImportLegacyLeaveOpeningsResultDto> ImportLeaveOpeningsAsync(
        IReadOnlyList<LegacyLeaveOpeningRow> rows, CancellationToken cancellationToken = default)
        => HandleAsync<ImportLegacyLeaveOpeningsCommand, ImportLegacyLeaveOpeningsResultDto>(
            new ImportLegacyLeaveOpeningsCommand(rows), cancellationToken);

    public Task<StaffOverviewDto> GetOverviewAsync(CancellationToken cancellationToken = default)
        => HandleAsync<GetStaffOverviewQuery, StaffOverviewDto>(new(), cancellationToken);

    public Task<int> RefreshWorkStoppagesAsync(CancellationToken cancellationToken = default)
        => HandleAsync<RefreshWorkStoppagesCommand, int>(new(), cancellationToken);

    /// <summary>
    /// The id, date and reason are packed into TerminateEmployeeCommand with no conversion. reason
    /// may be null, and date keeps whatever DateTimeKind the caller used.
    /// </summary>
    public Task<EmployeeDto> TerminateAsync(
        Guid id, DateTime date, string? reason, CancellationToken cancellationToken = default)
        => HandleAsync<TerminateEmployeeCommand, EmployeeDto>(
            new TerminateEmployeeCommand(id, date, reason), cancellationToken);

    /// <summary>
    /// The handler's bool is awaited and discarded, so the caller only sees completion or the
    /// handler's exception.
    /// </summary>
    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
        => await HandleAsync<DeleteEmployeeCommand, bool>(new DeleteEmployeeCommand(id), cancellationToken);
}
