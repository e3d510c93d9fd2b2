/*
 * Lists, saves and deletes employee loans by forwarding a query or command to the inherited
 * HandleAsync. The optional employee id filter is passed through as given.
 */
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Client.Wpf.Services.Interfaces;

namespace QuadaNex.Client.Wpf.Services.Local;

/// <summary>Prêts salariés en local via les handlers CQRS.</summary>
internal sealed class LocalLoanService(IHandlerInvoker invoker)
    : LocalServiceBase(invoker), ILoanService
{
    public Task<IReadOnlyList<LoanDto>> GetLoansAsync(
        Guid? employeeId = null, CancellationToken cancellationToken = default)
        => HandleAsync<GetLoansQuery, IReadOnlyList<LoanDto>>(
            new GetLoansQuery(employeeId), cancellationToken);

    public Task<LoanDto> SaveAsync(
        SaveLoanCommand command, CancellationToken cancellationToken = default)
        => HandleAsync<SaveLoanCommand, LoanDto>(command, cancellationToken);

    /// <summary>
    /// Awaiting here turns the handler's Task&lt;bool&gt; into a plain Task, dropping the flag
    /// while still surfacing the handler's exceptions.
    /// </summary>
    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
        => await HandleAsync<DeleteLoanCommand, bool>(new DeleteLoanCommand(id), cancellationToken);
}
