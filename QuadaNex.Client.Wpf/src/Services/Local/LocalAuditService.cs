/*
 * Fetches audit log entries for a date range through the inherited HandleAsync.
 */
using QuadaNex.Application;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Client.Wpf.Services.Interfaces;

namespace QuadaNex.Client.Wpf.Services.Local;

/// <summary>Service local du journal d'audit.</summary>
internal sealed class LocalAuditService(IHandlerInvoker invoker) : LocalServiceBase(invoker), IAuditService
{
    /// <summary>
    /// Blank or whitespace-only search text becomes null and other text is trimmed, so "  abc " is
    /// sent as "abc".
    /// </summary>
    public Task<IReadOnlyList<AuditEntryDto>> GetAsync(DateOnly from, DateOnly to, string? text = null, CancellationToken cancellationToken = default)
        => HandleAsync<GetAuditLogQuery, IReadOnlyList<AuditEntryDto>>(
            new GetAuditLogQuery(from, to, string.IsNullOrWhiteSpace(text) ? null : text.Trim()), cancellationToken);
}
