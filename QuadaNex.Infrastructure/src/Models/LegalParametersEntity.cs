namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// LegalParameters table: legal parameters identified by code, with a validity range and content in JSON.
/// </summary>
public sealed class LegalParametersEntity
{
    public Guid Id { get; set; }

    public string Code { get; set; } = null!;

    public string Label { get; set; } = null!;

    public DateTime ValidFrom { get; set; }

    /// <summary>
    /// A null ValidTo leaves the validity range open at its upper end.
    /// </summary>
    public DateTime? ValidTo { get; set; }

    public string? Source { get; set; }

    public int Status { get; set; }

    /// <summary>
    /// ContentJson is non-nullable, so every parameter set needs some JSON content.
    /// </summary>
    public string ContentJson { get; set; } = null!;

    public DateTime CreatedAt { get; set; }

    public DateTime UpdatedAt { get; set; }
}
