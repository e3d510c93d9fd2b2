using System.Globalization;
using System.Text;
using QuadaNex.Application.Dto;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Declarations.Damancom;

/// <summary>
/// Builds the CNSS Damancom declaration file (BDS) from the preestablished file
/// of the month and the employees' validated payslips.
///
/// The file is fixed-width, 260-character lines.
///
/// <list type="bullet">
/// <item><description>B00 — header: transfer n°.</description></item>
/// <item><description>B01 — release: affiliation n° (7), period (6),
/// company name (40), activity (40), address (120), city (20), zip (6),
/// agency (2), issue and due dates (8).</description></item>
/// <item><description>B02 — one line per insured of the preestablished file:
/// number (9), name (60), children (2), allowances due (6),
/// allowances to deduct (6), net allowances (6), allowances to reverse (6),
/// days worked (2), real salary (13), ceilinged salary (9),
/// social situation (2) and a control over the number, the allowances to
/// reverse, the days, both salaries and the rank (19).</description></item>
/// </list>
/// B03 closes the socialisation detail; B04/B05 the entrants part; B06 closes
/// the release. The sums run over the B02 <b>as declared</b> (allowances taken
/// from the preestablished file).
/// </summary>
public static class DamancomBdsBuilder
{
    // Days declared per month are capped at 26.
    private const decimal MaxDays = 26;
    public const int LineLength = 260;

    /// <summary>
    /// Damancom social situation of an insured: the label written on the B02
    /// line and the code carried as its rank.
    /// </summary>
    private static readonly Dictionary<EmployeeSituation, (string Label, int Code)> Situations = new()
    {
        [EmployeeSituation.Outgoing] = ("SO", 1), // sortant
        [EmployeeSituation.Deceased] = ("DE", 2), // décédé
        [EmployeeSituation.Maternity] = ("IT", 3), // congé de maternité
        [EmployeeSituation.Sickness] = ("IL", 4), // congé de maladie
        [EmployeeSituation.WorkAccident] = ("AT", 5), // accident du travail
        [EmployeeSituation.MaintainedWithoutPay] = ("MS", 7), // maintenu sans salaire
        [EmployeeSituation.OccupationalDisease] = ("MP", 8), // maladie professionnelle
    };

    /// <param name="companyAffiliate">The n° d'affiliation of the active
    /// company, or null. A preestablished file whose affiliation does not match
    /// it is reported as an error.</param>
    public static DamancomBds Build(DamancomPreestablished pre, string? companyAffiliate, IReadOnlyList<DamancomEmployee> employees)
    {
        var errors = new List<DeclarationErrorDto>();
        var warnings = new List<DeclarationErrorDto>();

        // The error is raised only when the preestablished affiliation parses; if the company
        // affiliation is missing or unparsable while the file's parses, that also counts as a
        // mismatch.
        if (long.TryParse(pre.Affiliate, out var preAffiliate)
            && (!long.TryParse(companyAffiliate, out var expectedAffiliate) || preAffiliate != expectedAffiliate))
        {
            errors.Add(new DeclarationErrorDto(
                "Dossier", pre.CompanyName,
                $"Le n° d'affiliation du dossier ({companyAffiliate ?? "non renseigné"}) " +
                $"n'est pas celui du fichier préétabli ({pre.Affiliate}) : " +
                "ouvrez le bon dossier ou corrigez-le (Dossier › Fiche société)."));
        }

        // Insured known from the preestablished file, by CNSS number.
        var knownByNumber = pre.Insured
            .Where(i => long.TryParse(i.Number, out _))
            .ToDictionary(i => long.Parse(i.Number, CultureInfo.InvariantCulture), i => i);

        var detail = new List<Detail>();        // insured already in the file → B02
        var entrants = new List<Detail>();      // declared entrants → B04
        var counted = new HashSet<long>();

        // The employees are matched with the CNSS number; an insured of the
        // file absent from the month's payroll is reported as a warning.
        foreach (var row in employees
            .OrderBy(e => e.Employee.CnssNumber, StringComparer.Ordinal)
            .ThenBy(e => e.Employee.Number, StringComparer.OrdinalIgnoreCase))
        {
            var employee = row.Employee;
            var name = $"{employee.LastName} {employee.FirstName}";
            // Paid days are floored before the cap, so 25.5 days gives 25 and 30 gives 26.
            var days = (int)Math.Min(Math.Floor(row.PaidDays), MaxDays);

            // NumberStyles.None rejects signs, spaces and separators, so a malformed number fails
            // to parse and leaves cnssNumber at 0, which routes the employee to the entrant or
            // error branches below.
            long.TryParse(employee.CnssNumber?.Trim(), NumberStyles.None,
                CultureInfo.InvariantCulture, out var cnssNumber);

            // A number of 0 is never looked up, so an unparsed number cannot match an insured.
            if (cnssNumber != 0 && knownByNumber.TryGetValue(cnssNumber, out var known))
            {
                counted.Add(cnssNumber);
                // A situation missing from the table yields the default tuple, so the label is
                // null (written blank) and the rank is 0.
                var dest = Situations.GetValueOrDefault(employee.Situation);
                detail.Add(new Detail(
                    cnssNumber, name, known.Children,
                    known.AllowanceDue, known.AllowanceToDeduct, known.AllowanceNet,
                    0, days, Centimes(row.RealSalary), Centimes(row.CeilingedSalary),
                    dest.Label ?? string.Empty, dest.Code));
            }
            else if (cnssNumber == 0 && string.IsNullOrWhiteSpace(employee.NationalId))
            {
                errors.Add(new DeclarationErrorDto(employee.Number, name,
                    "Ni le n° de la C.N.S.S ni la carte nationale ne sont renseignés : " +
                    "l'entrant ne peut pas être déclaré."));
            }
            else
            {
                // An entrant with no usable CNSS number still has a national id here, and is
                // written with number 0.
                entrants.Add(new Detail(
                    cnssNumber, name, 0, 0, 0, 0, 0, days,
                    Centimes(row.RealSalary), Centimes(row.CeilingedSalary),
                    string.Empty, 0, employee.NationalId?.Trim()));
                warnings.Add(new DeclarationErrorDto(employee.Number, name,
                    "Absent du fichier préétabli : déclaré comme entrant."));
            }
        }

        // Insured of the preestablished file absent from this month's payroll.
        foreach (var insured in knownByNumber.Values
            .Where(i => !counted.Contains(long.Parse(i.Number, CultureInfo.InvariantCulture))))
        {
            // Insured whose number did not parse were left out of knownByNumber, so they get no
            // warning here.
            warnings.Add(new DeclarationErrorDto(insured.Number, insured.Name,
                "Assuré du fichier préétabli sans bulletin validé ce mois-ci : " +
                "sa situation (sortie, maladie…) n'est pas déclarée."));
        }

        var lines = new List<string>();
        // Widths add up to LineLength: 3 + 14 + 2 + 241 = 260.
        lines.Add("B00" + Text(pre.TransferId, 14) + "B0" + Text(string.Empty, 241));

        lines.Add("B01" + Text(pre.Affiliate, 7) + Text(pre.Period, 6) + Text(pre.CompanyName, 40)
            + Text(pre.Activity, 40) + Text(pre.Address, 120) + Text(pre.City, 20)
            + Text(pre.ZipCode, 6) + Text(pre.Agency, 2) + Text(pre.IssueDate, 8)
            + Text(pre.DueDate, 8));

        foreach (var d in detail)
        {
            // Widths add up to 260: 3 + 7 + 6 + 9 + 60 + 2 + 6 * 4 + 2 + 13 + 9 + 2 + 19 + 104.
            lines.Add("B02" + Text(pre.Affiliate, 7) + Text(pre.Period, 6)
                + Num(d.Number, 9) + Text(d.Name, 60) + Num(d.Children, 2)
                + Num(d.AllowanceDue, 6) + Num(d.AllowanceToDeduct, 6) + Num(d.AllowanceNet, 6)
                + Num(d.AllowanceToReverse, 6) + Num(d.Days, 2) + Num(d.Real, 13)
                + Num(d.Ceilinged, 9) + Text(d.Situation, 2) + Num(d.Control(), 19)
                + Text(string.Empty, 104));
        }

        var social = new Totals(detail.Count,
            detail.Sum(d => d.Children), detail.Sum(d => d.AllowanceDue),
            detail.Sum(d => d.AllowanceToDeduct), detail.Sum(d => d.AllowanceNet),
            detail.Sum(d => d.Number), detail.Sum(d => d.AllowanceToReverse),
            detail.Sum(d => d.Days), detail.Sum(d => d.Real), detail.Sum(d => d.Ceilinged),
            detail.Sum(d => d.Control()));

        // Widths add up to 260, with the filler making the line's length up to LineLength.
        lines.Add("B03" + Text(pre.Affiliate, 7) + Text(pre.Period, 6) + Num(social.Count, 6)
            + Num(social.Children, 6) + Num(social.AllowanceDue, 12) + Num(social.AllowanceToDeduct, 12)
            + Num(social.AllowanceNet, 12) + Num(social.Numbers, 15) + Num(social.AllowanceToReverse, 12)
            + Num(social.Days, 6) + Num(social.Real, 15) + Num(social.Ceilinged, 13)
            + Num(social.Control, 19) + Text(string.Empty, 116));

        foreach (var d in entrants)
        {
            // Widths add up to 260: 3 + 7 + 6 + 9 + 60 + 8 + 2 + 13 + 9 + 19 + 124.
            lines.Add("B04" + Text(pre.Affiliate, 7) + Text(pre.Period, 6)
                + Num(d.Number, 9) + Text(d.Name, 60) + Text(d.NationalId, 8)
                + Num(d.Days, 2) + Num(d.Real, 13) + Num(d.Ceilinged, 9)
                + Num(d.Control(), 19) + Text(string.Empty, 124));
        }

        // Entrants carry no allowances or situation, so those totals are 0 and only count,
        // numbers, days, salaries and control are summed.
        var entrantsTotals = new Totals(entrants.Count, 0, 0, 0, 0,
            entrants.Sum(d => d.Number), 0, entrants.Sum(d => d.Days),
            entrants.Sum(d => d.Real), entrants.Sum(d => d.Ceilinged),
            entrants.Sum(d => d.Control()));

        lines.Add("B05" + Text(pre.Affiliate, 7) + Text(pre.Period, 6) + Num(entrantsTotals.Count, 6)
            + Num(entrantsTotals.Numbers, 15) + Num(entrantsTotals.Days, 6) + Num(entrantsTotals.Real, 15)
            + Num(entrantsTotals.Ceilinged, 13) + Num(entrantsTotals.Control, 19)
            + Text(string.Empty, 170));

        // B06 closes the release with the sums of both parts.
        lines.Add("B06" + Text(pre.Affiliate, 7) + Text(pre.Period, 6)
            + Num(social.Count + entrantsTotals.Count, 6)
            + Num(social.Numbers + entrantsTotals.Numbers, 15)
            + Num(social.Days + entrantsTotals.Days, 6)
            + Num(social.Real + entrantsTotals.Real, 15)
            + Num(social.Ceilinged + entrantsTotals.Ceilinged, 13)
            + Num(social.Control + entrantsTotals.Control, 19)
            + Text(string.Empty, 170));

        return new DamancomBds(lines, detail.Count, entrants.Count, errors, warnings);
    }

    /// <summary>File name of a BDS download: BDS_&lt;affiliate&gt;_&lt;period&gt;.txt.</summary>
    public static string FileName(DamancomPreestablished pre) => $"BDS_{pre.Affiliate}_{pre.Period}.txt";

    /// <summary>An amount in centimes, truncated to whole centimes.</summary>
    private static long Centimes(decimal amount) => (long)Math.Truncate(amount * 100m);

    /// <summary>Left-justified text field, blank-padded to its width (extra characters truncated).</summary>
    private static string Text(string? value, int width)
    {
        var clean = Plain(value ?? string.Empty);
        // A value that is longer than the field is cut to the width, so every field keeps a fixed
        // position on the line.
        return clean.Length >= width ? clean[..width] : clean.PadRight(width);
    }

    /// <summary>Right-justified zero-filled numeric field (the last digits on overflow).</summary>
    private static string Num(long value, int width)
    {
        var digits = Math.Abs(value).ToString(CultureInfo.InvariantCulture);
        // On overflow only the rightmost width digits are kept and the sign is dropped, so a
        // too-large or negative value is written silently rather than rejected.
        return digits.Length < width ? digits.PadLeft(width, '0') : digits[^width..];
    }

    /// <summary>
    /// Accents are stripped and letters uppercased; any other character outside
    /// printable ASCII becomes a blank so it cannot overflow to the next field.
    /// </summary>
    private static string Plain(string value)
    {
        var sb = new StringBuilder(value.Length);
        // FormD splits accented letters into a base letter and a combining mark; the marks are
        // dropped below, so "é" becomes "E".
        var decomposed = value.Normalize(NormalizationForm.FormD);
        for (var i = 0; i < decomposed.Length; i++)
        {
            var c = decomposed[i];
            if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                continue;
            // Each character maps to exactly one output character, so after the accents are
            // removed the field width computed by Text matches the characters written.
            sb.Append(c is >= ' ' and <= '~' ? char.ToUpperInvariant(c) : ' ');
        }

        return sb.ToString();
    }

    /// <summary>A socialisation detail line (one insured).</summary>
    private sealed record Detail(
        long Number,             // 9  N° d'affiliation à la CNSS
        string Name,             // 60 Nom et prénom
        int Children,            // 2  Nombre d'enfants à charge
        long AllowanceDue,       // 6  Allocations dues (déclarées)
        long AllowanceToDeduct,  // 6  Allocations à déduire (déclarées)
        long AllowanceNet,       // 6  Montant net des allocations
        long AllowanceToReverse, // 6  Allocations à reverser
        int Days,                // 2  Nombre de jours travaillés
        long Real,               // 13 Salaire réel en centimes
        long Ceilinged,          // 9  Salaire plafonné en centimes
        string Situation,        // 2  Situation sociale
        int Rank,                //    Rang (code de la situation)
        string? NationalId = null)
    {
        /// <summary>
        /// The control sums the number, allowances to reverse, days, both salaries in centimes and
        /// the rank; the B03, B05 and B06 controls are the sums of these. Example: number
        /// 123456789, 0 to reverse, 26 days, real 500000, ceilinged 500000, rank 0 gives 124456815.
        /// </summary>
        public long Control() => Number + AllowanceToReverse + Days + Real + Ceilinged + Rank;
    }

    /// <summary>Totals of a block of detail lines (footers B03/B05).</summary>
    private sealed record Totals(int Count, long Children, long AllowanceDue, long AllowanceToDeduct,
        long AllowanceNet, long Numbers, long AllowanceToReverse, long Days, long Real,
        long Ceilinged, long Control);
}
