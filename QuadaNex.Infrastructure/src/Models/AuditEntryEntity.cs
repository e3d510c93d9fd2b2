namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Persistence shape of one audit trail entry, tenant-scoped by <see cref="CompanyId"/>.
/// </summary>
public sealed class AuditEntryEntity
{
    /// <summary>Primary key.</summary>
    public Guid Id { get; set; }

    /// <summary>Tenant key.</summary>
    public Guid CompanyId { get; set; }

    /// <summary>Instant the change was recorded.</summary>
    public DateTime OccurredAt { get; set; }

    /// <summary>Who made the change.</summary>
    public string? UserName { get; set; }

    /// <summary>The operation name (Create/Update/Delete) as a string.</summary>
    public string? Operation { get; set; }

    /// <summary>The action name.</summary>
    public string? Action { get; set; }

    /// <summary>Id of the entity the change is about; null when there is none.</summary>
    public Guid? EntityId { get; set; }

    /// <summary>Human-readable trace of the entity; null when unavailable.</summary>
    public string? Reference { get; set; }
}
