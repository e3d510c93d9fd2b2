/*
 * Exposes income tax, beneficiary, CIMR and Damancom declaration operations to the client. Each
 * method wraps its arguments in a query or command and hands it, with the caller's cancellation
 * token, to the HandleAsync inherited from LocalServiceBase, whose constructor receives the
 * injected IHandlerInvoker. The class keeps no state of its own, so calls can come in any order.
 * Each result is the TResult named in the HandleAsync type arguments, returned as the handler
 * produced it.
 */
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Client.Wpf.Services.Interfaces;

namespace QuadaNex.Client.Wpf.Services.Local;

/// <summary>Déclarations (IR, CIMR, Damancom) en local via les handlers CQRS.</summary>
internal sealed class LocalDeclarationService(IHandlerInvoker invoker)
    : LocalServiceBase(invoker), IDeclarationService
{
    public Task<IncomeTaxDeclarationDto> GetIncomeTaxDeclarationAsync(
        Guid exerciceId, CancellationToken cancellationToken = default)
        => HandleAsync<GetIncomeTaxDeclarationQuery, IncomeTaxDeclarationDto>(
            new GetIncomeTaxDeclarationQuery(exerciceId), cancellationToken);

    public Task<IReadOnlyList<IncomeTaxPaymentDto>> GetIncomeTaxPaymentsAsync(
        Guid exerciceId, CancellationToken cancellationToken = default)
        => HandleAsync<GetIncomeTaxPaymentsQuery, IReadOnlyList<IncomeTaxPaymentDto>>(
            new GetIncomeTaxPaymentsQuery(exerciceId), cancellationToken);

    /// <summary>
    /// The caller builds the whole command and it is forwarded untouched; the saved payment comes
    /// back as the handler's IncomeTaxPaymentDto.
    /// </summary>
    public Task<IncomeTaxPaymentDto> SaveIncomeTaxPaymentAsync(
        SaveIncomeTaxPaymentCommand command, CancellationToken cancellationToken = default)
        => HandleAsync<SaveIncomeTaxPaymentCommand, IncomeTaxPaymentDto>(command, cancellationToken);

    /// <summary>
    /// Awaits the handler's bool and drops it. Callers get a plain Task that completes after the
    /// delete and rethrows any handler exception, but they cannot tell a true result from a false
    /// one.
    /// </summary>
    public async Task DeleteIncomeTaxPaymentAsync(
        Guid id, CancellationToken cancellationToken = default)
        => await HandleAsync<DeleteIncomeTaxPaymentCommand, bool>(
            new DeleteIncomeTaxPaymentCommand(id), cancellationToken);

    public Task<ExerciceBeneficiariesDto> GetExerciceBeneficiariesAsync(
        Guid exerciceId, CancellationToken cancellationToken = default)
        => HandleAsync<GetExerciceBeneficiariesQuery, ExerciceBeneficiariesDto>(
            new GetExerciceBeneficiariesQuery(exerciceId), cancellationToken);

    public Task<ExerciceBeneficiariesDto> SaveExerciceBeneficiariesAsync(
        SaveExerciceBeneficiariesCommand command, CancellationToken cancellationToken = default)
        => HandleAsync<SaveExerciceBeneficiariesCommand, ExerciceBeneficiariesDto>(command, cancellationToken);

    /// <summary>
    /// Year and quarter are not range-checked here, so a quarter such as 0 or 5 reaches
    /// GetCimrDeclarationQuery unchanged.
    /// </summary>
    public Task<CimrDeclarationDto> GetCimrDeclarationAsync(
        int year, int quarter, CancellationToken cancellationToken = default)
        => HandleAsync<GetCimrDeclarationQuery, CimrDeclarationDto>(
            new GetCimrDeclarationQuery(year, quarter), cancellationToken);

    public Task<DamancomBdsDto> GetDamancomBdsAsync(
        IReadOnlyList<string> preestablishedLines, CancellationToken cancellationToken = default)
        => HandleAsync<GetDamancomBdsQuery, DamancomBdsDto>(
            new GetDamancomBdsQuery(preestablishedLines), cancellationToken);
}
