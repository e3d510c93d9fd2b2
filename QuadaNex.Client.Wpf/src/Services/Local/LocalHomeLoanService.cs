/*
 * Lists home loans and their instalment schedules, and saves and deletes them. Each call sends one
 * query or command, with the caller's cancellation token, to the inherited HandleAsync.
 */
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Client.Wpf.Services.Interfaces;

namespace QuadaNex.Client.Wpf.Services.Local;

/// <summary>Prêts immobiliers en local via les handlers CQRS.</summary>
internal sealed class LocalHomeLoanService(IHandlerInvoker invoker)
    : LocalServiceBase(invoker), IHomeLoanService
{
    /// <summary>
    /// Leaving employeeId null puts a null filter into GetHomeLoansQuery; the handler decides what
    /// that lists.
    /// </summary>
    public Task<IReadOnlyList<HomeLoanDto>> GetHomeLoansAsync(
        Guid? employeeId = null, CancellationToken cancellationToken = default)
        => HandleAsync<GetHomeLoansQuery, IReadOnlyList<HomeLoanDto>>(
            new GetHomeLoansQuery(employeeId), cancellationToken);

    /// <summary>
    /// Only the loan id is sent; the instalment list is the handler's reply, returned as is.
    /// </summary>
    public Task<IReadOnlyList<HomeLoanInstalmentDto>> GetScheduleAsync(
        Guid id, CancellationToken cancellationToken = default)
        => HandleAsync<GetHomeLoanScheduleQuery, IReadOnlyList<HomeLoanInstalmentDto>>(
            new GetHomeLoanScheduleQuery(id), cancellationToken);

    public Task<HomeLoanDto> SaveAsync(
        SaveHomeLoanCommand command, CancellationToken cancellationToken = default)
        => HandleAsync<SaveHomeLoanCommand, HomeLoanDto>(command, cancellationToken);

    /// <summary>
    /// The handler's bool is awaited and discarded, so completion or a thrown exception is all the
    /// caller learns.
    /// </summary>
    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
        => await HandleAsync<DeleteHomeLoanCommand, bool>(new DeleteHomeLoanCommand(id), cancellationToken);
}
