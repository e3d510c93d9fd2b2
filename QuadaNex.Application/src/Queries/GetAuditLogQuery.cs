/*
 * Checks an audit-log query's date range, then passes it with the optional text filter and a fixed
 * entry cap to the audit repository.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Queries;

// Le journal avec filtres (PER-90).
public sealed record GetAuditLogQuery(DateOnly From, DateOnly To, string? Text = null);

public sealed class GetAuditLogQueryHandler(IAuditRepository audit)
    : IHandler<GetAuditLogQuery, IReadOnlyList<AuditEntryDto>>
{
    private const int MaxEntries = 2000;

    public Task<IReadOnlyList<AuditEntryDto>> HandleAsync(
        GetAuditLogQuery query,
        CancellationToken cancellationToken = default)
    {
        // Equal dates pass, so a single-day range is allowed; only an end before the start is
        // rejected.
        if (query.To < query.From)
        {
            throw new DomainException("La fin de la période doit suivre son début.");
        }

        return audit.ListAsync(query.From, query.To, query.Text, MaxEntries, cancellationToken);
    }
}
