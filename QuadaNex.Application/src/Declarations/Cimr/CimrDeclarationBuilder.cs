using System.Globalization;
using System.Text;
using QuadaNex.Application.Dto;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Declarations.Cimr;

/// <summary>
/// Builds the CIMR quarterly declaration file. The inputs are the employee's CIMR affiliation (member number, category, rate and
/// affiliation date), the employee card (identity, civil status, contact) and the quarter's validated payslip totals.
/// The result is a <see cref="CimrDeclaration"/> holding the fixed-width lines, the number of declared employees, the blocking errors
/// and the warnings. Affiliates without a validated payslip in the quarter are left out, with a warning when they are active.
/// Those missing a name, sex, date of birth, ID or mobile number are reported in <see cref="DeclarationErrorDto"/> instead.
/// </summary>
public static class CimrDeclarationBuilder
{
    /// <summary>The columns of a fixed-width line.</summary>
    public const int LineLength = 190;

    /// <summary>First and last day of the given quarter (1 to 4).</summary>
    public static (DateTime From, DateTime To) QuarterRange(int year, int quarter)
    {
        // Quarter 2 starts in month 4; the end is the first day of the quarter's last month plus
        // one month minus one day, so Q1 ends on 31 March.
        var from = new DateTime(year, ((quarter - 1) * 3) + 1, 1);
        return (from, new DateTime(year, quarter * 3, 1).AddMonths(1).AddDays(-1));
    }

    /// <summary>The standard file name of a quarter's declaration («CIMR_000000_2026_T1.TXT»).</summary>
    public static string FileName(string adherent, int year, int quarter) =>
        $"CIMR_{Num(long.TryParse(adherent, out var n) ? n : 0, 6)}_{year}_T{quarter}.TXT";

    /// <summary>Builds the quarter's declaration from each employee's quarterly salary and validated payslips.</summary>
    public static CimrDeclaration Build(
        string? adherent,
        int year,
        int quarter,
        decimal quarterCeiling,
        IReadOnlyList<CimrEmployee> employees)
    {
        var errors = new List<DeclarationErrorDto>();
        var exceptions = new List<DeclarationErrorDto>();
        var (from, to) = QuarterRange(year, quarter);

        var member = adherent?.Trim();
        // At most six ASCII digits are accepted. The file name and lines still write 000000 when
        // the number is invalid, so callers must check errors first.
        if (string.IsNullOrEmpty(member) || member.Length > 6 || !member.All(char.IsAsciiDigit))
            errors.Add(new("Dossier", "N° d'adhérent CIMR",
                "Le n° d'adhérent CIMR du dossier (6 chiffres) est manquant ou invalide : saisissez-le dans "
                + "Dossier › Fiche société › Autres affiliations (organisme « CIMR »)."));

        var lines = new List<(int Category, string Number, string Line)>();
        var declared = 0;
        foreach (var (employee, rawSalary, payslips) in employees.OrderBy(x => x.Employee.Number, StringComparer.OrdinalIgnoreCase))
        {
            var registration = employee.Cimr;
            if (registration is null) continue;

            // Despite the name, this is true when the termination date falls inside the quarter;
            // such a leaver gets a '7' line even with no payslip.
            var departedBeforeQuarter = employee.TerminationDate is { } t && t.Date >= from && t.Date <= to;
            if (payslips == 0 && !departedBeforeQuarter)
            {
                if (employee.IsActive && employee.HireDate.Date <= to)
                    exceptions.Add(new(employee.Number, employee.FullName,
                        "Affilié à la CIMR mais sans bulletin validé sur le trimestre : il n'est pas dans le fichier."));
                continue;
            }

            var name = employee.FullName;
            var issues = new List<string>();
            if (string.IsNullOrWhiteSpace(employee.LastName) || string.IsNullOrWhiteSpace(employee.FirstName)) issues.Add("nom et prénom");
            if (employee.Sex is null) issues.Add("sexe");
            if (employee.BirthDate is null) issues.Add("date de naissance");
            var cin = Identity(employee);
            if (cin.Length == 0) issues.Add("CIN (ou titre de séjour)");
            else if (cin.Length > 10) issues.Add("CIN de plus de 10 caractères");
            // Only a mobile number (002126xxxxxxxx for a Moroccan one) can be written in the GSM field.
            var gsm = Gsm(employee.Phone);
            if (gsm is null) issues.Add("numéro de GSM (002126xxxxxxxx pour un numéro marocain)");
            // An employee with any missing field is left out of the file entirely, not only of the
            // affected field.
            if (issues.Count > 0)
            {
                errors.Add(new(employee.Number, name, "À renseigner pour la CIMR : " + string.Join(", ", issues) + "."));
                continue;
            }

            if (string.IsNullOrEmpty(registration.MemberNumber))
                exceptions.Add(new(employee.Number, name,
                    "Sans matricule CIMR : déclaré comme nouvel affilié (la CIMR lui en attribue un, à reporter sur sa fiche)."));
            if (rawSalary <= 0 && !departedBeforeQuarter)
                exceptions.Add(new(employee.Number, name, "Salaire du trimestre nul."));
            var email = (employee.Email ?? string.Empty).Trim();
            if (email.Length > 35)
            {
                exceptions.Add(new(employee.Number, name,
                    "Adresse e-mail de plus de 35 caractères : elle n'est pas reportée dans le fichier."));
                email = string.Empty;
            }

            // The count is per employee, not per line, so a split employee is counted once.
            declared++;
            // Family status comes from the record in force at quarter end, or else from the latest
            // record.
            var at = employee.FamilyOn(to)
                ?? employee.Families.OrderBy(f => f.EffectiveFrom).LastOrDefault();
            var salary = Math.Max(0, rawSalary);

            // One line for the whole salary, or, when the affiliation is split at the CNSS quarterly ceiling, one line up to the ceiling
            // and one for the part above it in the matching upper category.
            var categorySalaries = new List<(int Category, decimal Salary)>();
            if (registration.SplitAtCnssCeiling && quarterCeiling > 0)
            {
                categorySalaries.Add((registration.Category, Math.Min(salary, quarterCeiling)));
                // Example with a ceiling of 18,000 and a salary of 25,000 in category 5: one line
                // of 18,000 in category 5 and one of 7,000 in category 95. Category 12 would give
                // 22 for the part above.
                if (salary > quarterCeiling)
                    categorySalaries.Add((registration.Category + (registration.Category < 10 ? 90 : 10), salary - quarterCeiling));
            }
            else
            {
                categorySalaries.Add((registration.Category, salary));
            }

            foreach (var (category, lineSalary) in categorySalaries)
            {
                var line = new StringBuilder(LineLength);
                line.Append(departedBeforeQuarter ? '7' : '2');
                line.Append(Num(long.TryParse(member, out var m) ? m : 0, 6));
                line.Append(Num(category, 2));
                line.Append(Num(long.TryParse(registration.MemberNumber, out var cm) ? cm : 0, 9));
                line.Append(Num((long)Math.Round(registration.Rate * 100), 4));
                line.Append(Text(employee.LastName, 25));
                line.Append(Text(employee.FirstName, 25));
                line.Append(Text(employee.Number.Length <= 6 ? employee.Number : string.Empty, 6));
                line.Append(employee.Sex == Sex.Female ? 'F' : 'M');
                line.Append(IsMoroccan(employee.Nationality) ? 'M' : 'A');
                line.Append(Date(registration.AffiliationDate));
                line.Append(Date(employee.BirthDate!.Value));
                line.Append(at?.MaritalStatus switch
                {
                    MaritalStatus.Single => 'C',
                    MaritalStatus.Married => 'M',
                    MaritalStatus.Divorced => 'D',
                    MaritalStatus.Widowed => 'V',
                    _ => ' ',
                });
                // Children are written as one digit: 48 is '0', and counts above 9 are written as
                // '9'.
                line.Append(at is null ? ' ' : (char)(48 + Math.Min(9, Math.Max(0, at.Children))));
                // The amount is written in hundredths over ten digits: 1,234.565 becomes
                // 0000123457.
                line.Append(Num((long)Math.Round(lineSalary * 100, MidpointRounding.AwayFromZero), 10));
                line.Append(departedBeforeQuarter ? Date(employee.TerminationDate!.Value) : Num(0, 8));
                line.Append(Text(cin, 10));
                // A missing, zero or non-numeric CNSS number is written as ten nines.
                line.Append(Num(long.TryParse(employee.CnssNumber?.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var cs) && cs > 0 ? cs : 9_999_999_999, 10));
                line.Append(gsm);
                line.Append(Text(email, 35));
                line.Append(Num(quarter, 1));
                line.Append(Num(year, 4));
                lines.Add((category, employee.Number, line.ToString()));
            }
        }

        // The file is sorted by category first, so both lines of a split employee can end up
        // apart.
        return new(lines
            .OrderBy(l => l.Category)
            .ThenBy(l => l.Number, StringComparer.OrdinalIgnoreCase)
            .Select(l => l.Line)
            .ToList(),
            declared,
            errors,
            exceptions);
    }

    /// <summary>The GSM in the file's form: 00212 followed by the nine digits of a Moroccan mobile number. The number may be stored in
    /// national form (05/06/07…), international form (+212…, 00212…) or without the leading zero (5…/6…/7…); a number already in the
    /// 00 form with 14 digits is kept as is. Any other number comes back <c>null</c>.</summary>
    public static string? Gsm(string? phone)
    {
        var digits = new string((phone ?? string.Empty).Where(char.IsAsciiDigit).ToArray());
        if (digits.Length == 0) return null;

        // Already international: 00 with 14 digits, or 212 without the access code.
        if (digits.StartsWith("00") && digits.Length == 14) return digits;
        if (digits.StartsWith("212") && digits.Length == 12) return "00" + digits;

        // National form: 05…, 06… or 07…, ten digits.
        if (digits.StartsWith('0') && digits.Length == 10 && digits[1] is '5' or '6' or '7') return "00212" + digits[1..];

        // Nine digits without the leading zero.
        return digits.Length == 9 && digits[0] is '5' or '6' or '7' ? "00212" + digits : null;
    }

    private static bool IsMoroccan(string? nationality)
    {
        var n = Plain(nationality ?? string.Empty).Trim();
        // An empty nationality counts as Moroccan.
        return n.Length == 0 || n.StartsWith("MAROC", StringComparison.Ordinal) || n == "M";
    }

    private static string Identity(QuadaNex.Domain.Entities.Employee e)
    {
        var raw = !string.IsNullOrWhiteSpace(e.NationalId) ? e.NationalId! : (e.ResidencePermit ?? string.Empty);
        // The national ID is preferred; the residence permit is used only when it is blank. Spaces
        // are removed after Plain, so the length check sees the squeezed value.
        return Plain(raw).Replace(" ", string.Empty);
    }

    private static string Date(DateTime date) => date.ToString("ddMMyyyy", CultureInfo.InvariantCulture);

    private static string Text(string? value, int width)
    {
        var v = Plain(value ?? string.Empty);
        return v.Length >= width ? v[..width] : v.PadRight(width);
    }

    private static string Num(long value, int width)
    {
        var s = Math.Abs(value).ToString(CultureInfo.InvariantCulture);
        // Numbers keep only their rightmost digits when too long, and the sign is dropped, so a
        // negative value is written as its absolute value.
        return s.Length >= width ? s[^width..] : s.PadLeft(width, '0');
    }

    /// <summary>Uppercase ASCII with accents stripped and everything else blanked.</summary>
    private static string Plain(string value)
    {
        var sb = new StringBuilder(value.Length);
        foreach (var ch in value.Normalize(NormalizationForm.FormD))
            if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                sb.Append(ch is >= ' ' and <= '~' ? char.ToUpperInvariant(ch) : ' ');
        // The trailing Trim means Text pads after removing edge spaces, so a value shorter than
        // the width is always left-aligned.
        return sb.ToString().Trim();
    }
}
