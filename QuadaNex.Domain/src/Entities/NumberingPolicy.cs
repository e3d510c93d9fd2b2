/*
 * Numbers a company's documents of one type as the prefix, a hyphen and a counter padded to six
 * digits. NextNumber only reads the counter, so it returns the same number until Advance consumes
 * it. TryRewind can give back only the number that Advance consumed last.
 */
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Domain.Entities;

public sealed class NumberingPolicy : CompanyScopedAggregateRoot
{
    public NumberingType DocumentType { get; private set; }
    public string Prefix { get; private set; } = null!;
    public int NextSequence { get; private set; }

    // EF Core
    private NumberingPolicy() { }

    public NumberingPolicy(
        Guid companyId,
        NumberingType documentType,
        string prefix,
        int initialSequence = 1) : base(companyId)
    {
        if (!Enum.IsDefined(documentType))
        {
            throw new DomainException("Document type is invalid.");
        }

        if (string.IsNullOrWhiteSpace(prefix))
        {
            throw new DomainException("Numbering prefix is required.");
        }

        DocumentType = documentType;
        Prefix = prefix.Trim();
        NextSequence = initialSequence;
    }

    public NumberingPolicy(Guid id, Guid companyId, NumberingType documentType, string prefix, int nextSequence)
        : this(companyId, documentType, prefix, nextSequence)
    {
        Id = id;
    }

    /// <summary>
    /// With prefix "INV" and counter 42 this gives "INV-000042"; past 999999 the number simply
    /// grows longer.
    /// </summary>
    public string NextNumber() => $"{Prefix}-{NextSequence:D6}";

    public void Advance()
    {
        NextSequence++;
        MarkUpdated();
    }

    /// <summary>
    /// After "INV-000042" is issued the counter is 43, so "inv-000042" rewinds it to 42, while
    /// "INV-000041" returns false.
    /// </summary>
    public bool TryRewind(string number)
    {
        // Only the most recent number can be given back; anything else would let
        // the numbers in use be handed out again.
        if (NextSequence <= 1 || !string.Equals(number, $"{Prefix}-{NextSequence - 1:D6}", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        NextSequence--;
        MarkUpdated();
        return true;
    }
}
