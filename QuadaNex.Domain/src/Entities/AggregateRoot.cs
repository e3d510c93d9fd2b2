/*
 * Base for entities that carry an identifier and audit stamps. New entities get a fresh Guid and
 * UTC timestamps, while the five-argument constructor rebuilds an entity from stored values.
 */
namespace QuadaNex.Domain.Entities;

public abstract class AggregateRoot
{
    public Guid Id { get; protected set; }
    public DateTime CreatedAt { get; protected set; }
    public DateTime UpdatedAt { get; protected set; }
    public string? CreatedBy { get; protected set; }
    public string? UpdatedBy { get; protected set; }

    protected AggregateRoot()
    {
        Id = Guid.NewGuid();
        CreatedAt = DateTime.UtcNow;
        UpdatedAt = DateTime.UtcNow;
    }

    protected AggregateRoot(Guid id, DateTime createdAt, DateTime updatedAt, string? createdBy, string? updatedBy)
    {
        Id = id;
        CreatedAt = createdAt;
        UpdatedAt = updatedAt;
        CreatedBy = createdBy;
        UpdatedBy = updatedBy;
    }

    protected void SetAudit(string? userId = null)
    {
        // Gives the creator and the last updater the same user.
        CreatedBy = userId;
        UpdatedBy = userId;
    }

    /// <summary>
    /// Omitting userId sets UpdatedBy to null instead of keeping the previous value.
    /// </summary>
    protected void MarkUpdated(string? userId = null)
    {
        UpdatedAt = DateTime.UtcNow;
        UpdatedBy = userId;
    }
}
