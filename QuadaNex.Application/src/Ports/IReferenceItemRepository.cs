/*
 * Declares the persistence contract for configurable reference items: fetch by identifier, list by
 * an optional kind, save one or many, and delete by identifier.
 */
namespace QuadaNex.Application.Ports;

/// <summary>Port d'accès persistant au référentiel paramétrable.</summary>
public interface IReferenceItemRepository
{
    /// <summary>
    /// The result is nullable, so callers must handle an absent item.
    /// </summary>
    Task<Domain.Entities.ReferenceItem?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<Domain.Entities.ReferenceItem>> ListAsync(Domain.Enums.ReferenceKind? kind, CancellationToken cancellationToken = default);

    Task SaveAsync(Domain.Entities.ReferenceItem item, CancellationToken cancellationToken = default);

    Task SaveManyAsync(IEnumerable<Domain.Entities.ReferenceItem> items, CancellationToken cancellationToken = default);

    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);
}
