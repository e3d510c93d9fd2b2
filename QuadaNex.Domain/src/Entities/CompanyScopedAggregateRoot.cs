/*
 * Adds an owning company to each aggregate. Only the constructor that takes just a company checks
 * it, and it rejects Guid.Empty.
 */
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Domain.Entities;

public abstract class CompanyScopedAggregateRoot : AggregateRoot
{
    public Guid CompanyId { get; protected set; }

    /// <summary>
    /// Leaves CompanyId as Guid.Empty.
    /// </summary>
    protected CompanyScopedAggregateRoot()
    {
    }

    /// <summary>
    /// Copies the stored company without the empty check.
    /// </summary>
    protected CompanyScopedAggregateRoot(Guid id, Guid companyId, DateTime createdAt, DateTime updatedAt, string? createdBy, string? updatedBy)
        : base(id, createdAt, updatedAt, createdBy, updatedBy)
    {
        CompanyId = companyId;
    }

    protected CompanyScopedAggregateRoot(Guid companyId)
    {
        if (companyId == Guid.Empty)
        {
            throw new DomainException("CompanyId is required.");
        }

        CompanyId = companyId;
    }
}
