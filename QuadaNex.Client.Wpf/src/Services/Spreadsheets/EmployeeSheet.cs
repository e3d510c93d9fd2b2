using System.Globalization;
using System.Text;
using QuadaNex.Application.Commands;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Wpf.Services.Spreadsheets;

/// <summary>
/// Fiche Salariés : gabarit de saisie en masse et lecture de la feuille remplie. Employee
/// sheet: the bulk entry template and the reading of the filled sheet.
/// </summary>
public static class EmployeeSheet
{
    /// <summary>
    /// These titles must stay recognizable by Classify, or a filled template would lose columns on
    /// reading. For example, « Taux CIMR (%) » normalizes to tauxcimr and maps to CimrRate. The
    /// template carries no data rows.
    /// </summary>
    public static byte[] Template() => ExcelExport.Build(
        "Salariés",
        "Liste des salariés à importer",
        "Obligatoires : nom, prénom, date d'entrée, salaire de base. " +
        "Genre : Homme / Femme · " +
        "Situation familiale : Célibataire / Marié / Divorcé / Veuf · " +
        "Contrat : " + string.Join(", ", Enum.GetValues<ContractType>().Select(Texts.Label)) + " (Permanent si vide) · " +
        "Mode de paiement : Virement / Espèces / Chèque · " +
        "Périodicité : " + string.Join(", ", Enum.GetValues<PaymentFrequency>().Select(Texts.Label)) + " (Mensuel si vide) · " +
        "Profil de paie : son nom dans le paramétrage (profil par défaut si vide) · " +
        "Paiement horaire : Oui pour un salarié payé à l'heure (le salaire de base est alors son taux horaire), Non si vide · " +
        "Date de fin de contrat : pour un contrat à durée déterminée · " +
        "Date de sortie : pour reprendre un salarié déjà parti · " +
        "Situation : " + string.Join(", ", Enum.GetValues<EmployeeSituation>().Select(Texts.Label)) + " (En activité si vide) · " +
        "CIMR : le n°, la catégorie et le taux sont à donner ensemble (date d'affiliation = date d'entrée si vide, TCNSS : Oui / Non), sinon le salarié est créé sans affiliation. " +
        "Commune : son code ou son nom, tels qu'ils sont dans le paramétrage. " +
        "Les fonctions, services, villes et banques inconnus sont ajoutés au paramétrage.",
        new[]
        {
            new ExcelColumn("Matricule", ExcelFormat.Text, 12),
            new ExcelColumn("Nom", ExcelFormat.Text, 18),
            new ExcelColumn("Prénom", ExcelFormat.Text, 18),
            new ExcelColumn("Genre", ExcelFormat.Text, 10),
            new ExcelColumn("Date de naissance", ExcelFormat.Date, 16),
            new ExcelColumn("Situation familiale", ExcelFormat.Text, 18),
            new ExcelColumn("Nb d'enfants", ExcelFormat.Integer, 12),
            new ExcelColumn("Nb de personnes à charge", ExcelFormat.Integer, 22),
            new ExcelColumn("Fonction", ExcelFormat.Text, 20),
            new ExcelColumn("Service", ExcelFormat.Text, 20),
            new ExcelColumn("Date d'entrée", ExcelFormat.Date, 14),
            new ExcelColumn("Type de contrat", ExcelFormat.Text, 18),
            new ExcelColumn("Salaire de base (DH)", ExcelFormat.Amount, 18),
            new ExcelColumn("CIN", ExcelFormat.Text, 12),
            new ExcelColumn("N° CNSS", ExcelFormat.Text, 14),
            new ExcelColumn("Identifiant fiscal", ExcelFormat.Text, 16),
            new ExcelColumn("N° PPR", ExcelFormat.Text, 12),
            new ExcelColumn("Adresse", ExcelFormat.Text, 30),
            new ExcelColumn("Code postal", ExcelFormat.Text, 12),
            new ExcelColumn("Ville", ExcelFormat.Text, 16),
            new ExcelColumn("Commune", ExcelFormat.Text, 18),
            new ExcelColumn("Banque", ExcelFormat.Text, 18),
            new ExcelColumn("RIB", ExcelFormat.Text, 28),
            new ExcelColumn("Mode de paiement", ExcelFormat.Text, 16),
            new ExcelColumn("Téléphone", ExcelFormat.Text, 14),
            new ExcelColumn("E-mail", ExcelFormat.Text, 24),
            new ExcelColumn("N° CIMR", ExcelFormat.Text, 12),
            new ExcelColumn("Catégorie CIMR", ExcelFormat.Integer, 14),
            new ExcelColumn("Taux CIMR (%)", ExcelFormat.Amount, 14),
            new ExcelColumn("Date d'affiliation CIMR", ExcelFormat.Date, 20),
            new ExcelColumn("TCNSS CIMR", ExcelFormat.Text, 12),
            new ExcelColumn("Titre de séjour", ExcelFormat.Text, 16),
            new ExcelColumn("Profil de paie", ExcelFormat.Text, 18),
            new ExcelColumn("Périodicité de paie", ExcelFormat.Text, 18),
            new ExcelColumn("Paiement horaire", ExcelFormat.Text, 16),
            new ExcelColumn("Date de fin de contrat", ExcelFormat.Date, 20),
            new ExcelColumn("Date de sortie", ExcelFormat.Date, 14),
            new ExcelColumn("Situation", ExcelFormat.Text, 18),
        },
        Array.Empty<IReadOnlyList<object>>(),
        null);

    /// <summary>Lit la feuille remplie et rend les salariés à enregistrer, avec les cellules qu'il
    /// a fallu ignorer. / Reads the filled sheet, returning the employees to record and the cells
    /// that had to be ignored.</summary>
    public static IReadOnlyList<EmployeeImportRow> Read(IReadOnlyList<string[]> sheet, out IReadOnlyList<string> problems)
    {
        var issues = new List<string>();
        // problems aliases the list, so issues added later still reach the caller.
        problems = issues;
        var header = -1;
        Dictionary<Field, int> columns = new();
        // The scan stops at the first header row found, and rows above it are skipped.
        for (var r = 0; r < sheet.Count && header < 0; r++)
        {
            var map = new Dictionary<Field, int>();
            for (var c = 0; c < sheet[r].Length; c++)
            {
                if (Classify(sheet[r][c]) is not { } field) continue;
                // On a repeated title the first column wins, and the later one is then reported as
                // unrecognized below.
                if (!map.ContainsKey(field)) map[field] = c;
            }
            // A header needs « Nom » plus at least two other recognized titles, e.g. Nom, Prénom
            // and Ville.
            if (map.ContainsKey(Field.LastName) && map.Count >= 3)
            {
                header = r;
                columns = map;
            }
        }
        if (header < 0)
        {
            issues.Add("Aucune ligne de titres reconnue : la feuille doit avoir au moins les colonnes « Nom », « Prénom » et « Date d'entrée » (ou « Salaire de base »). Utilisez le gabarit.");
            return Array.Empty<EmployeeImportRow>();
        }
        // Every unmapped header cell is reported, except blanks and titles starting with « adresse
        // », such as « Adresse 2 », which are dropped silently.
        foreach (var col in sheet[header].Select((t, i) => (t, i)).Where(x => !columns.Values.Contains(x.i)))
        {
            if (col.t is { } title && !string.IsNullOrWhiteSpace(title) && !Normalize(title).StartsWith("adresse", StringComparison.Ordinal))
                issues.Add($"Colonne « {title.Trim()} » non reconnue : elle est ignorée.");
        }
        var rows = new List<EmployeeImportRow>();
        for (var r = header + 1; r < sheet.Count; r++)
        {
            var cells = sheet[r];
            // This is the 1-based row number, as Excel shows it when the rows read start at the
            // sheet's first row.
            var line = r + 1;
            // A row shorter than the header gives null for the missing cells, the same as a blank
            // cell.
            string? Cell(Field f) => columns.TryGetValue(f, out var col) && col < cells.Length ? PlainText(cells[col]) : null;
            // Une ligne vide : rien d'essentiel, elle est ignorée silencieusement.
            if (new[] { Field.Number, Field.LastName, Field.FirstName, Field.NationalId, Field.HireDate, Field.Salary }.All(f => Cell(f) is null)) continue;
            // A blank cell gives null silently. Text that fails to parse also gives null but adds
            // a problem, and the row is still kept with that field empty.
            Nullable<T> Parse<T>(Field f, string what, Func<string, Nullable<T>> parser) where T : struct
            {
                var text = Cell(f);
                if (text is null) return null;
                var value = parser(text);
                if (value is null) issues.Add($"Ligne {line} : « {text} » n'est pas {what}, la cellule est ignorée.");
                return value;
            }
            var sex = Parse<Sex>(Field.Sex, "un genre (Homme ou Femme)", ParseSex);
            var birthDate = Parse<DateTime>(Field.BirthDate, "une date", ParseDate);
            var marital = Parse<MaritalStatus>(Field.Marital, "une situation familiale (Célibataire, Marié, Divorcé ou Veuf)", ParseMarital);
            var children = Parse<int>(Field.Children, "un nombre d'enfants", ParseInt);
            var dependants = Parse<int>(Field.Dependants, "un nombre de personnes à charge", ParseInt);
            var hireDate = Parse<DateTime>(Field.HireDate, "une date", ParseDate);
            var contract = Parse<ContractType>(Field.Contract, "un type de contrat connu", ParseContract);
            var salary = Parse<decimal>(Field.Salary, "un montant", ParseAmount);
            var payment = Parse<PaymentMethod>(Field.Payment, "un mode de paiement (Virement, Espèces ou Chèque)", ParsePayment);
            var cimrCategory = Parse<int>(Field.CimrCategory, "une catégorie CIMR (0 à 99)", ParseInt);
            var cimrRate = Parse<decimal>(Field.CimrRate, "un taux CIMR", ParseRate);
            var cimrDate = Parse<DateTime>(Field.CimrDate, "une date", ParseDate);
            var cimrSplit = Parse<bool>(Field.CimrSplit, "Oui ou Non", ParseYesNo);
            // The arguments are positional and must follow the EmployeeImportRow constructor
            // order, where Rib comes before Bank. Parse calls run in argument order, which sets
            // the order of this row's problems.
            rows.Add(new EmployeeImportRow(
                line,
                Cell(Field.Number), Cell(Field.LastName), Cell(Field.FirstName),
                sex, birthDate, marital, children, dependants,
                Cell(Field.Job), Cell(Field.Department),
                hireDate, contract, salary,
                Cell(Field.NationalId), Cell(Field.Cnss), Cell(Field.TaxId), Cell(Field.Ppr),
                Cell(Field.Address), Cell(Field.Zip), Cell(Field.City), Cell(Field.Municipality),
                Cell(Field.Rib), Cell(Field.Bank),
                payment,
                Cell(Field.Phone), Cell(Field.Email),
                Parse<PaymentFrequency>(Field.Frequency, "une périodicité de paie connue", ParseFrequency),
                Parse<EmployeeSituation>(Field.Situation, "une situation connue", ParseSituation),
                Parse<DateTime>(Field.TerminationDate, "une date", ParseDate),
                Cell(Field.ResidencePermit), Cell(Field.Profile),
                Cell(Field.CimrNumber), cimrCategory, cimrRate, cimrDate, cimrSplit,
                Parse<DateTime>(Field.ContractEnd, "une date", ParseDate),
                Parse<bool>(Field.Hourly, "Oui ou Non", ParseYesNo)));
        }
        return rows;
    }

    // ── Reconnaissance des titres ─────────────────────────────────────────────

    private enum Field
    {
        Number, LastName, FirstName, Sex, BirthDate, Marital, Children, Dependants, Job, Department,
        HireDate, Contract, Salary, NationalId, Cnss, TaxId, Ppr, Address, Zip, City, Municipality,
        Rib, Bank, Payment, Phone, Email, CimrNumber, CimrCategory, CimrRate, CimrDate, CimrSplit, ResidencePermit,
        Profile, Frequency, ContractEnd, TerminationDate, Situation, Hourly,
    }

    /// <summary>
    /// The first match wins, so the order of the tests matters. CIMR titles are taken first because
    /// « TCNSS CIMR » would otherwise hit the cnss test further down.
    /// </summary>
    private static Field? Classify(string title)
    {
        var t = Normalize(title);
        if (t.Length == 0) return null;
        if (t.Contains("cimr"))
        {
            if (t.Contains("tcnss") || t.Contains("plafond")) return Field.CimrSplit;
            if (t.Contains("categ")) return Field.CimrCategory;
            if (t.Contains("taux")) return Field.CimrRate;
            // A title with « date » gives the affiliation date, and one with only « affil » gives
            // the CIMR number.
            if (t.Contains("date") || t.Contains("affil")) return t.Contains("date") ? Field.CimrDate : Field.CimrNumber;
            return Field.CimrNumber;
        }
        if (t.Contains("sejour")) return Field.ResidencePermit;
        // « Salaire horaire » and « Taux horaire » are not Hourly, and the first goes on to
        // Salary. This test runs before the payment rule because « Paiement horaire » also
        // contains « paiement ».
        if (t.Contains("horaire") && !t.Contains("salaire") && !t.Contains("taux")) return Field.Hourly;
        if (t.StartsWith("profil", StringComparison.Ordinal)) return Field.Profile;
        if (t.Contains("periodicite") || t.Contains("frequence")) return Field.Frequency;
        // Contract-end and leaving dates are tested before the « contrat » rule, so « Date de fin
        // de contrat » is not read as the contract type.
        if (t.StartsWith("date", StringComparison.Ordinal) && t.Contains("fin") && t.Contains("contrat")) return Field.ContractEnd;
        if (t.StartsWith("date", StringComparison.Ordinal) && (t.Contains("sortie") || t.Contains("depart"))) return Field.TerminationDate;
        // This is an exact match only, so « Situation familiale » falls through to Marital.
        if (t == "situation") return Field.Situation;
        // « N° » normalizes to « n » because ° is dropped. « N° CNSS » becomes ncnss and is not
        // caught here.
        if (t == "matricule" || t == "numero" || t == "n" || t.StartsWith("matricule", StringComparison.Ordinal)) return Field.Number;
        if (t == "nom" || t == "nomdefamille" || t == "lastname") return Field.LastName;
        if (t == "prenom" || t == "prenoms" || t == "firstname") return Field.FirstName;
        if (t == "genre" || t == "sexe") return Field.Sex;
        if (t.Contains("naiss")) return Field.BirthDate;
        if (t.Contains("situationfamiliale") || t.Contains("etatcivil") || t.Contains("situationmatrimoniale")) return Field.Marital;
        if (t.Contains("enfa")) return Field.Children;
        if (t.Contains("charge") || t.Contains("deduction")) return Field.Dependants;
        if (t == "fonction" || t == "poste" || t == "metier" || t == "emploi") return Field.Job;
        if (t == "service" || t == "departement" || t == "direction") return Field.Department;
        if (((t.StartsWith("date", StringComparison.Ordinal)) && (t.Contains("entr") || t.Contains("enrt") || t.Contains("embauche"))) || t == "embauche" || t == "dateentree") return Field.HireDate;
        if (t.Contains("contrat")) return Field.Contract;
        // « net » is excluded so that a net salary column is not read as the base salary.
        if (t.Contains("salaire") && !t.Contains("net")) return Field.Salary;
        if (t == "cin" || t == "cni" || t == "cartenationale" || t.Contains("cartedidentite")) return Field.NationalId;
        if (t.Contains("cnss")) return Field.Cnss;
        if (t.Contains("fiscal") || t == "if") return Field.TaxId;
        if (t == "ppr" || t == "nppr") return Field.Ppr;
        // « Adresse 2 » is left unmapped here and is then ignored without a problem.
        if (t.StartsWith("adresse", StringComparison.Ordinal) && !t.EndsWith("2", StringComparison.Ordinal)) return Field.Address;
        if (t == "codepostal" || t == "cp" || t == "postal") return Field.Zip;
        if (t == "ville") return Field.City;
        if (t == "commune") return Field.Municipality;
        if (t == "banque") return Field.Bank;
        if (t == "rib" || t == "compte" || t == "numerodecompte" || t == "numerocompte" || t.StartsWith("rib", StringComparison.Ordinal)) return Field.Rib;
        if (t.Contains("paiement") || t.Contains("reglement")) return Field.Payment;
        if (t == "telephone" || t == "tel" || t == "gsm" || t == "mobile") return Field.Phone;
        if (t == "email" || t == "mail" || t == "courriel") return Field.Email;
        return null;
    }

    /// <summary>Le texte comme il s'affiche, sans le « .0 » qu'Excel ajoute aux numéros.</summary>
    private static string? PlainText(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        var value = text.Trim();
        // A number in scientific notation is written out in full, e.g. « 1.23456789012E+11 »
        // becomes 123456789012. Only an uppercase E is checked.
        if (value.Contains('E') && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var big))
            return ((decimal)big).ToString("0", CultureInfo.InvariantCulture);
        // « 12345.0 » becomes 12345, while « 12.50 » or « A1.0 » stay as they are.
        return value.EndsWith(".0", StringComparison.Ordinal) && value[..^2].All(char.IsDigit) ? value[..^2] : value;
    }

    // ── Lecture des valeurs ───────────────────────────────────────────────────

    private static readonly CultureInfo French = CultureInfo.GetCultureInfo("fr-FR");

    private static DateTime? ParseDate(string text)
    {
        // Une vraie date arrive sous forme de nombre OLE.
        if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var oa) && oa is > 1 and < 80000)
            return DateTime.FromOADate(oa).Date;
        // The day comes before the month, so « 03/04/2024 » is 3 April. Two-digit years follow the
        // fr-FR calendar's cutoff.
        string[] formats = ["dd/MM/yyyy", "d/M/yyyy", "dd-MM-yyyy", "d-M-yyyy", "dd.MM.yyyy", "yyyy-MM-dd", "dd/MM/yy"];
        if (DateTime.TryParseExact(text, formats, French, DateTimeStyles.None, out var d)) return d.Date;
        return DateTime.TryParse(text, French, DateTimeStyles.None, out var p) ? p.Date : null;
    }

    private static decimal? ParseAmount(string text)
    {
        // « 1 234,50 », with a normal or non-breaking space, becomes 1234.50. A dot used as a
        // thousands separator, as in « 1.234,50 », does not parse. Negative values are refused.
        var num = text.Replace(',', '.').Replace(" ", string.Empty).Replace("\u00A0", string.Empty);
        return decimal.TryParse(num, NumberStyles.Number, CultureInfo.InvariantCulture, out var d) && d >= 0 ? d : null;
    }

    /// <summary>
    /// The rate stays in percent, so « 6,5 % » gives 6.5, not 0.065.
    /// </summary>
    private static decimal? ParseRate(string text) => ParseAmount(text.Replace("%", string.Empty));

    /// <summary>
    /// « x » counts as yes, for a ticked cell, and « Oui. » works because punctuation is dropped.
    /// </summary>
    private static bool? ParseYesNo(string text) => Normalize(text) switch
    {
        "oui" or "yes" or "vrai" or "1" or "o" or "x" or "y" => true,
        "non" or "faux" or "no" or "0" or "n" => false,
        _ => null,
    };

    private static int? ParseInt(string text)
        => ParseAmount(text) is { } d && d == decimal.Floor(d) && d < 100 ? (int)d : null;

    private static Sex? ParseSex(string text) => Normalize(text) switch
    {
        "homme" or "masculin" or "h" or "m" => Sex.Male,
        "femme" or "feminin" or "f" => Sex.Female,
        _ => null,
    };

    private static MaritalStatus? ParseMarital(string text)
    {
        var t = Normalize(text);
        if (t.StartsWith("cel", StringComparison.Ordinal) || t == "c") return MaritalStatus.Single;
        if (t.StartsWith("mar", StringComparison.Ordinal) || t == "m") return MaritalStatus.Married;
        if (t.StartsWith("div", StringComparison.Ordinal) || t == "d") return MaritalStatus.Divorced;
        if (t.StartsWith("veu", StringComparison.Ordinal) || t == "v") return MaritalStatus.Widowed;
        return null;
    }

    private static ContractType? ParseContract(string text)
    {
        var t = Normalize(text);
        // Labels and enum names are tried first, so a new ContractType value is accepted without
        // changing the aliases below.
        foreach (var c in Enum.GetValues<ContractType>())
            if (t == Normalize(Texts.Label(c)) || t == Normalize(c.ToString())) return c;
        return t switch
        {
            "cdi" or "cdd" or "salarie" or "permanente" => ContractType.Permanent,
            "stagiaires" or "stage" => ContractType.Intern,
            "occasionnelle" => ContractType.Occasional,
            _ => null,
        };
    }

    private static PaymentFrequency? ParseFrequency(string text)
    {
        var t = Normalize(text);
        foreach (var f in Enum.GetValues<PaymentFrequency>())
            if (t == Normalize(Texts.Label(f)) || t == Normalize(f.ToString())) return f;
        return t switch
        {
            "mensuelle" or "mois" => PaymentFrequency.Monthly,
            "quinzaine" or "bimensuel" or "quinzomadaire" => PaymentFrequency.Fortnightly,
            "hebdo" or "semaine" => PaymentFrequency.Weekly,
            "jour" or "journaliere" => PaymentFrequency.Daily,
            _ => null,
        };
    }

    private static EmployeeSituation? ParseSituation(string text)
    {
        var t = Normalize(text);
        foreach (var s in Enum.GetValues<EmployeeSituation>())
            if (t == Normalize(Texts.Label(s)) || t == Normalize(s.ToString())) return s;
        return t is "actif" or "enactivite" ? EmployeeSituation.Working : null;
    }

    private static PaymentMethod? ParsePayment(string text) => Normalize(text) switch
    {
        "virement" or "vir" or "sir" or "banque" => PaymentMethod.Transfer,
        "espece" or "especes" or "es" or "cash" => PaymentMethod.Cash,
        "cheque" or "ch" => PaymentMethod.Cheque,
        _ => null,
    };

    /// <summary>Minuscules sans accent ni ponctuation, pour reconnaître « N° CNSS »,
    /// « E-mail », « RIB/NCPT »… / Lower case without accent or punctuation.</summary>
    private static string Normalize(string? text)
    {
        var sb = new StringBuilder();
        // FormD splits each accented letter into its base letter and a combining mark, and the
        // mark is then dropped. « Prénom » gives prenom and « E-mail » gives email.
        foreach (var ch in (text ?? string.Empty).Normalize(NormalizationForm.FormD))
        {
            if (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.NonSpacingMark) continue;
            if (char.IsLetterOrDigit(ch)) sb.Append(char.ToLowerInvariant(ch));
        }
        return sb.ToString();
    }
}
