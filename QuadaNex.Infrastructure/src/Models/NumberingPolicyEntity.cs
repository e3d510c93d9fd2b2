namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Table <c>NumberingPolicy</c> — numbering policy (prefix and counter).
/// </summary>
public sealed class NumberingPolicyEntity
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public int DocumentType { get; set; }
    public string Prefix { get; set; } = null!;
    /// <summary>
    /// NextSequence holds the next counter value for the prefix of this document type.
    /// </summary>
    public int NextSequence { get; set; }
}
