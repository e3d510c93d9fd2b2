/*
 * Wraps company-level backup, restore preview, restore and deletion requests into command or query
 * objects and passes each one, with the caller's token, to the inherited HandleAsync.
 */
using QuadaNex.Application;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Client.Wpf.Services.Interfaces;

namespace QuadaNex.Client.Wpf.Services.Local;

/// <summary>Service local des sauvegardes métier et des suppressions d'entreprise.</summary>
internal sealed class LocalCompanyBackupService(IHandlerInvoker invoker) : LocalServiceBase(invoker), ICompanyBackupService
{
    public Task<CompanyBackupDto> BackupAsync(CancellationToken cancellationToken = default)
        => HandleAsync<BackupCompanyCommand, CompanyBackupDto>(new BackupCompanyCommand(), cancellationToken);

    /// <summary>
    /// The byte array is handed to the query as is; this wrapper neither copies nor checks it.
    /// </summary>
    public Task<CompanyRestorePreviewDto> PreviewAsync(byte[] content, CancellationToken cancellationToken = default)
        => HandleAsync<PreviewCompanyRestoreQuery, CompanyRestorePreviewDto>(new PreviewCompanyRestoreQuery(content), cancellationToken);

    /// <summary>
    /// confirmName travels with the company id inside DeleteCompanyCommand; this wrapper does not
    /// compare it with anything.
    /// </summary>
    public Task<CompanyDeletionDto> DeleteAsync(Guid companyId, string confirmName, CancellationToken cancellationToken = default)
        => HandleAsync<DeleteCompanyCommand, CompanyDeletionDto>(new DeleteCompanyCommand(companyId, confirmName), cancellationToken);

    public Task<CompanyRestoreDto> RestoreAsync(byte[] content, CancellationToken cancellationToken = default)
        => HandleAsync<RestoreCompanyCommand, CompanyRestoreDto>(new RestoreCompanyCommand(content), cancellationToken);
}
