/*
 * Turns the text lines of a pre-established DAMANCOM file into a DamancomPreestablished record.
 * The first A00 and A01 lines supply the header and employer fields, and each long enough A02 line
 * becomes one insured entry. All fields are read at fixed zero-based offsets through Field and
 * Number, which clip and trim rather than throw.
 */
using System.Globalization;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Declarations.Damancom;

/// <summary>
/// Reads a pre-established DAMANCOM file: fixed-width text with an A00 header record,
/// an A01 employer record and A02 insured records.
/// </summary>
public static class DamancomPreestablishedParser
{
    /// <summary>
    /// Parses the lines of a pre-established file into its structured layout.
    /// </summary>
    /// <param name="lines">Text lines.</param>
    /// <returns>Parsed transfer.</returns>
    /// <exception cref="DomainException">If the file is not a pre-established DAMANCOM file.</exception>
    public static DamancomPreestablished Parse(IEnumerable<string> lines)
    {
        // Three characters are needed for the record-type prefix, so blank and shorter lines are
        // dropped.
        var content = lines.Where(l => l.Length >= 3).ToList();

        // Only the first A00 and first A01 lines are used; any later duplicates are ignored.
        var header = content.FirstOrDefault(l => l.StartsWith("A00", StringComparison.Ordinal))
            ?? throw new DomainException("The file is not a pre-established DAMANCOM file: record A00 is missing.");
        var transfer = content.FirstOrDefault(l => l.StartsWith("A01", StringComparison.Ordinal))
            ?? throw new DomainException("The file is not a pre-established DAMANCOM file: record A01 is missing.");

        // 260 covers the last employer field, DueDate at offset 252 plus 8; 17 covers the header
        // identifier at 3 plus 14.
        if (header.Length < 17 || transfer.Length < 260)
        {
            throw new DomainException("The pre-established DAMANCOM file is truncated.");
        }

        var period = Field(transfer, 10, 6);
        // The digit check runs first, so int.Parse only sees digits; for example 202413 fails
        // because month 13 is above 12.
        if (period.Length != 6 || !period.All(char.IsDigit) || int.Parse(period[4..], CultureInfo.InvariantCulture) is < 1 or > 12)
        {
            throw new DomainException("The period of the pre-established DAMANCOM file is invalid.");
        }

        // A02 lines shorter than 105 characters, the end of the net allowance at 99 plus 6, are
        // skipped without error.
        var insured = content
            .Where(l => l.StartsWith("A02", StringComparison.Ordinal) && l.Length >= 105)
            .Select(l => new DamancomInsured(
                Number: Field(l, 16, 9),
                Name: Field(l, 25, 60),
                Children: (int)Number(l, 85, 2),
                AllowanceDue: Number(l, 87, 6),
                AllowanceToDeduct: Number(l, 93, 6),
                AllowanceNet: Number(l, 99, 6)))
            .ToList();

        return new DamancomPreestablished(
            TransferId: Field(header, 3, 14),
            Affiliate: Field(transfer, 3, 7),
            Period: period,
            CompanyName: Field(transfer, 16, 40),
            Activity: Field(transfer, 56, 40),
            Address: Field(transfer, 96, 120),
            City: Field(transfer, 216, 20),
            ZipCode: Field(transfer, 236, 6),
            Agency: Field(transfer, 242, 2),
            IssueDate: Field(transfer, 244, 8),
            DueDate: Field(transfer, 252, 8),
            Insured: insured);
    }

    /// <summary>
    /// Clips the length to what the line holds, so a short line gives a shorter or empty string
    /// instead of throwing.
    /// </summary>
    private static string Field(string line, int start, int length)
        => line.Length > start ? line.Substring(start, Math.Min(length, line.Length - start)).Trim() : string.Empty;

    /// <summary>
    /// NumberStyles.None rejects signs; blank or non-numeric fields become 0.
    /// </summary>
    private static long Number(string line, int start, int length)
        => long.TryParse(Field(line, start, length), NumberStyles.None, CultureInfo.InvariantCulture, out var value) ? value : 0;
}
