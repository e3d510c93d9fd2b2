/*
 * Implements the payslip service by wrapping each call's arguments in a query or command record
 * and passing it, with the cancellation token, to the handler invoker through HandleAsync. No
 * state is kept here, so results, validation and errors all come from the invoked handlers. Reads
 * build Get...Query records, while create, import, save, calculate, status change and delete build
 * commands. Save, calculate and status change also forward an etag string from the caller.
 */
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Client.Wpf.Services.Local;

/// <summary>
/// The primary constructor parameter goes straight to the base class, which keeps the only
/// reference to the invoker.
/// </summary>
internal sealed class LocalPayslipService(IHandlerInvoker invoker)
    : LocalServiceBase(invoker), IPayslipService
{
    /// <summary>
    /// Arguments are copied positionally into the query, with the optional tag placed last; skip
    /// and take choose the page, and null filters are passed on unchanged.
    /// </summary>
    public Task<PayslipPageDto> GetPayslipsPageAsync(Guid periodId, int? fortnight, PayslipStatus? status, string? text, int skip, int take, string? tag = null, CancellationToken cancellationToken = default) =>
        HandleAsync<GetPayslipsPageQuery, PayslipPageDto>(
            new GetPayslipsPageQuery(periodId, fortnight, status, text, skip, take, tag), cancellationToken);

    /// <summary>
    /// The legacy rows are handed over as given; any counting or rejection of rows is reported by
    /// the handler in the result DTO.
    /// </summary>
    public Task<ImportLegacyPayslipsResultDto> ImportLegacyAsync(IReadOnlyList<LegacyPayslipRow> rows, CancellationToken cancellationToken = default) =>
        HandleAsync<ImportLegacyPayslipsCommand, ImportLegacyPayslipsResultDto>(
            new ImportLegacyPayslipsCommand(rows), cancellationToken);

    public Task<IReadOnlyList<PayslipSummaryDto>> GetPayslipsAsync(Guid periodId, int? fortnight = null, string? tag = null, CancellationToken cancellationToken = default) =>
        HandleAsync<GetPayslipsQuery, IReadOnlyList<PayslipSummaryDto>>(new GetPayslipsQuery(periodId, fortnight, tag), cancellationToken);

    public Task<IReadOnlyList<PayslipDto>> GetPayslipDetailsAsync(IReadOnlyList<Guid> periodIds, int? fortnight = null, string? tag = null, CancellationToken cancellationToken = default) =>
        HandleAsync<GetPayslipDetailsQuery, IReadOnlyList<PayslipDto>>(
            new GetPayslipDetailsQuery(periodIds, fortnight, tag), cancellationToken);

    public Task<PayslipDto> GetPayslipAsync(Guid id, CancellationToken cancellationToken = default) =>
        HandleAsync<GetPayslipQuery, PayslipDto>(new GetPayslipQuery(id), cancellationToken);

    public Task<PayslipStatementDto> GetStatementAsync(Guid payslipId, CancellationToken cancellationToken = default) =>
        HandleAsync<GetPayslipStatementQuery, PayslipStatementDto>(new GetPayslipStatementQuery(payslipId), cancellationToken);

    /// <summary>
    /// A null employeeIds list, fortnight 0 and copyPrevious false are the defaults; they are
    /// forwarded as they are, and the handler decides what they select.
    /// </summary>
    public Task<CreatePayslipsResultDto> CreateAsync(Guid periodId, IReadOnlyList<Guid>? employeeIds = null,
        int fortnight = 0, bool copyPrevious = false, CancellationToken cancellationToken = default) =>
        HandleAsync<CreatePayslipsCommand, CreatePayslipsResultDto>(
            new CreatePayslipsCommand(periodId, employeeIds, fortnight, copyPrevious), cancellationToken);

    public Task<ImportPayslipVariablesResultDto> ImportVariablesAsync(Guid periodId,
        IReadOnlyList<PayslipVariableRow> rows, int fortnight = 0, CancellationToken cancellationToken = default) =>
        HandleAsync<ImportPayslipVariablesCommand, ImportPayslipVariablesResultDto>(
            new ImportPayslipVariablesCommand(periodId, rows, fortnight), cancellationToken);

    public Task<AccountingJournalDto> GetAccountingJournalAsync(Guid periodId, string? tag = null, CancellationToken cancellationToken = default) =>
        HandleAsync<GetAccountingJournalQuery, AccountingJournalDto>(new GetAccountingJournalQuery(periodId, tag), cancellationToken);

    /// <summary>
    /// The result type is nullable, so callers must handle a null dashboard.
    /// </summary>
    public Task<PayrollDashboardDto?> GetPayrollDashboardAsync(Guid? exerciceId = null, CancellationToken cancellationToken = default) =>
        HandleAsync<GetPayrollDashboardQuery, PayrollDashboardDto?>(new GetPayrollDashboardQuery(exerciceId), cancellationToken);

    /// <summary>
    /// Like CalculateAsync and ChangeStatusAsync, this passes the caller's etag unchanged to the
    /// handler and returns the payslip DTO that the handler produces.
    /// </summary>
    public Task<PayslipDto> SaveAsync(Guid id, PayslipInputs inputs, string etag, CancellationToken cancellationToken = default) =>
        HandleAsync<SavePayslipCommand, PayslipDto>(new SavePayslipCommand(id, inputs, etag), cancellationToken);

    public Task<PayslipDto> CalculateAsync(Guid id, string etag, CancellationToken cancellationToken = default) =>
        HandleAsync<CalculatePayslipCommand, PayslipDto>(new CalculatePayslipCommand(id, etag), cancellationToken);

    /// <summary>
    /// Unlike CreateAsync, fortnight here is nullable and defaults to null, and a null payslipIds
    /// list is also forwarded as it is.
    /// </summary>
    public Task<CalculatePayslipsResultDto> CalculateManyAsync(Guid periodId, IReadOnlyList<Guid>? payslipIds = null,
        int? fortnight = null, CancellationToken cancellationToken = default) =>
        HandleAsync<CalculatePayslipsCommand, CalculatePayslipsResultDto>(
            new CalculatePayslipsCommand(periodId, payslipIds, fortnight), cancellationToken);

    public Task<PayslipDto> ChangeStatusAsync(Guid id, PayslipAction action, string etag, CancellationToken cancellationToken = default) =>
        HandleAsync<ChangePayslipStatusCommand, PayslipDto>(new ChangePayslipStatusCommand(id, action, etag), cancellationToken);

    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // The handler's bool result is awaited and discarded, so the caller learns only that the
        // command completed or threw.
        await HandleAsync<DeletePayslipCommand, bool>(new DeletePayslipCommand(id), cancellationToken);
    }
}
