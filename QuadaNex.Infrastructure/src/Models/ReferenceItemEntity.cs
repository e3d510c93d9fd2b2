namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Employee reference data: an item (department, job title and similar) of a company, optionally under a parent item.
/// </summary>
public sealed class ReferenceItemEntity
{
    public Guid Id { get; set; }

    public Guid CompanyId { get; set; }

    public int Kind { get; set; }

    /// <summary>
    /// Only some kinds carry a code (a municipality does); the others have none.
    /// </summary>
    public string? Code { get; set; }

    public string Label { get; set; } = null!;

    /// <summary>
    /// A null ParentId marks an item at the top level.
    /// </summary>
    public Guid? ParentId { get; set; }
}
