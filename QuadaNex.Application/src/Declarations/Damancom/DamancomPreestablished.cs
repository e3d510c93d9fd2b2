using System.Globalization;

namespace QuadaNex.Application.Declarations.Damancom;

/// <summary>
/// A pre-established DAMANCOM file.
/// </summary>
/// <param name="TransferId">File identifier.</param>
/// <param name="Affiliate">Affiliation number of the employer.</param>
/// <param name="Period">Reference period in <c>yyyyMM</c>.</param>
/// <param name="CompanyName">Company name.</param>
/// <param name="Activity">Economic activity.</param>
/// <param name="Address">Address.</param>
/// <param name="City">City.</param>
/// <param name="ZipCode">Postal code.</param>
/// <param name="Agency">Agency.</param>
/// <param name="IssueDate">Issue date.</param>
/// <param name="DueDate">Payment due date.</param>
/// <param name="Insured">Insured persons.</param>
public sealed record DamancomPreestablished(
    string TransferId,
    string Affiliate,
    string Period,
    string CompanyName,
    string Activity,
    string Address,
    string City,
    string ZipCode,
    string Agency,
    string IssueDate,
    string DueDate,
    IReadOnlyList<DamancomInsured> Insured)
{
    /// <summary>
    /// Calendar year of the reference period.
    /// </summary>
    public int Year => int.Parse(Period[..4], CultureInfo.InvariantCulture);

    /// <summary>
    /// Calendar month of the reference period.
    /// </summary>
    public int Month => int.Parse(Period.Substring(4, 2), CultureInfo.InvariantCulture);
}
