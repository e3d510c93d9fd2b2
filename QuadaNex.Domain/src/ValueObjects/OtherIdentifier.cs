namespace QuadaNex.Domain.ValueObjects;
/// <summary>
/// OtherIdentifier value object
/// </summary>
public sealed record OtherIdentifier(
    string? Label,
    string? Number
)
{
    /// <summary>
    /// Length limit in characters; this record itself never checks Label or Number against it.
    /// </summary>
    public const int MaxLength = 50;
};
