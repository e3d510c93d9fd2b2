/*
 * Exposes absences and leave balances to the client by wrapping each request in a query or command
 * object and passing it, with the caller's token, to the inherited HandleAsync with the matching
 * result type.
 */
using QuadaNex.Application;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Client.Wpf.Services.Interfaces;

namespace QuadaNex.Client.Wpf.Services.Local;

/// <summary>Service local des absences et des soldes de congés.</summary>
internal sealed class LocalAbsenceService(IHandlerInvoker invoker) : LocalServiceBase(invoker), IAbsenceService
{
    /// <summary>
    /// A null employeeId is passed through unchanged inside GetAbsencesQuery.
    /// </summary>
    public Task<IReadOnlyList<AbsenceDto>> GetAbsencesAsync(Guid? employeeId = null, CancellationToken cancellationToken = default)
        => HandleAsync<GetAbsencesQuery, IReadOnlyList<AbsenceDto>>(new GetAbsencesQuery(employeeId), cancellationToken);

    public Task<AbsenceDto> SaveAsync(SaveAbsenceCommand command, CancellationToken cancellationToken = default)
        => HandleAsync<SaveAbsenceCommand, AbsenceDto>(command, cancellationToken);

    /// <summary>
    /// The bool result of the delete handler is awaited and then discarded, so callers see only
    /// completion or an exception.
    /// </summary>
    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
        => _ = await HandleAsync<DeleteAbsenceCommand, bool>(new DeleteAbsenceCommand(id), cancellationToken);

    public Task<IReadOnlyList<LeaveBalanceDto>> GetLeaveBalancesAsync(Guid exerciceId, CancellationToken cancellationToken = default)
        => HandleAsync<GetLeaveBalancesQuery, IReadOnlyList<LeaveBalanceDto>>(new GetLeaveBalancesQuery(exerciceId), cancellationToken);
}
