/*
 * Turns a loaded legacy dataset (LegacyData) into the application's import rows and save commands:
 * employees, payslips with their earning and fund lines, leave opening balances, absences, loans,
 * home loans, earning and fund headings, and work-time profiles. Most converters treat a null
 * source collection as empty and return a fresh list, and several also return how many records
 * they skipped. Shared helpers round doubles to two-decimal money, map integer ids to domain enums
 * and build unique heading codes. Payslip lines are grouped once into lookups by a normalized key,
 * and each payslip then takes its lines through that same key.
 */
using System.Text;
using QuadaNex.Application.Commands;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Infrastructure.Legacy;

/// <summary>
/// Transformation des données importées de Smart-paie en commandes de l'application.
/// </summary>
public static class LegacyMapping
{
    // ----- Salariés -----
    public static IReadOnlyList<EmployeeImportRow> ToEmployeeRows(LegacyData data, bool anonymize)
    {
        // ToDictionary throws on duplicate municipality ids; an employee whose id is missing from
        // the map gets a null municipality code.
        var municipalityCodes = data.Municipalities.ToDictionary(m => m.Id, m => m.Code);
        var rows = new List<EmployeeImportRow>();
        // The counter is incremented before use, so the first employee is numbered 2, the second
        // 3, and so on.
        var pseudoLine = 1;
        foreach (var employee in data.Employees)
        {
            pseudoLine++;
            var municipalityCode = employee.MunicipalityId is { } id && municipalityCodes.TryGetValue(id, out var code) ? code : null;
            var row = new EmployeeImportRow(
                pseudoLine, employee.Number,
                employee.LastName, employee.FirstName,
                Sex(employee.SexId), employee.BirthDate,
                Marital(employee.FamilySituationId), employee.ChildrenNumber, employee.DeductionsNumber,
                employee.Function, employee.Department,
                employee.EntryDate, Contract(employee.ContractTypeId),
                employee.BaseSalary is { } base_ ? (decimal)base_ : null,
                employee.Cin, employee.Cnss, employee.TaxIdentifier, employee.Ppr,
                Join(employee.AddressLine1, employee.AddressLine2), employee.Zip,
                null, municipalityCode, employee.Account, employee.Bank,
                Payment(employee.PaymentMethod, employee.Account),
                employee.Phone, employee.Email,
                Frequency(employee.PaymentTypeId),
                Situation(employee.SituationId), employee.ReleaseDate,
                employee.ResidencePermit, employee.ProfileName,
                null, null, null, null, null, null, employee.IsTimetable);
            // The anonymization index is pseudoLine - 1, so it runs 1, 2, 3…; the first employee
            // becomes "Nom0001".
            rows.Add(anonymize ? Anonymize(row, pseudoLine - 1) : row);
        }
        return rows;
    }

    // ----- Bulletins -----
    public static IReadOnlyList<LegacyPayslipRow> ToPayslipRows(LegacyData data)
    {
        // Both lookups are built once, before the payslips are enumerated, rather than being
        // searched again for each payslip.
        var earningItems = ItemLookup(data.PayslipEarnings);
        var fundItems = ItemLookup(data.PayslipFunds);
        var rows = new List<LegacyPayslipRow>();
        // Year example: for an exercise starting in July 2023, month 9 gives 2023 and month 3
        // gives 2024. The order is clamped to 1–2 only for payment type 1 and is 0 otherwise. The
        // item key uses the raw Order, trimmed upper-cased number and date part, exactly as
        // ItemLookup builds it; a payslip with no lines gets empty lists, because an ILookup
        // returns an empty sequence for a missing key.
        rows.AddRange((data.Payslips ?? Array.Empty<LegacyPayslip>()).Select(p => new LegacyPayslipRow(
            p.EmployeeNumber,
            // l'année de l'exercice désigne son début ; le mois du bulletin est le mois de paie ou
            // de complément (ordre 0), son rang (1-2) l'identifie parmi ceux du même mois
            p.ExerciceStart.Year + (p.Month < p.ExerciceStart.Month ? 1 : 0),
            p.Month,
            p.PaymentTypeId == 1 ? Math.Clamp(p.Order, 1, 2) : 0,
            Money(p.PaidDays), Money(p.BaseSalary), Money(p.Seniority), Money(p.Overtime),
            Money(p.Bonus), Money(p.Indemnity), Money(p.Gross),
            Money(p.CnssBase), Money(p.CnssCeilinged), Money(p.CnssEmployee), Money(p.AmoEmployee), Money(p.SocialOrganization),
            Money(p.TaxableGross), Money(p.ProfessionalExpenses), Money(p.TaxableNet), Money(p.IncomeTax), Money(p.Css),
            Money(p.Advance), Money(p.Round), Money(p.Net), Money(p.TotalDeductions), Money(p.EmployerContribution),
            p.IsValidated,
            new List<LegacyPayslipItem>(earningItems[(p.EmployeeNumber.Trim().ToUpperInvariant(), p.ExerciceStart.Date, p.Month, p.Order)]),
            new List<LegacyPayslipItem>(fundItems[(p.EmployeeNumber.Trim().ToUpperInvariant(), p.ExerciceStart.Date, p.Month, p.Order)]),
            p.IsValidated)));
        return rows;
    }

    // ----- Soldes d'ouverture des congés -----
    public static IReadOnlyList<LegacyLeaveOpeningRow> ToLeaveOpenings(LegacyData data, DateTime firstExerciceStart)
    {
        // Only openings whose exercise start date (time ignored) equals firstExerciceStart are
        // kept; the others are dropped without being counted.
        var kept = new List<LegacyLeaveOpeningRow>();
        kept.AddRange((data.LeaveOpenings ?? Array.Empty<LegacyLeaveOpening>())
            .Where(l => l.ExerciceStart.Date == firstExerciceStart.Date)
            .Select(l => new LegacyLeaveOpeningRow(l.EmployeeNumber, l.ExerciceStart.Date, Money(l.Days))));
        return kept;
    }

    // ----- Absences des salariés -----
    /// <summary>Absences reprises ; les motifs inconnus et les périodes incohérentes sont écartés et comptés.</summary>
    public static (IReadOnlyList<(string EmployeeNumber, AbsenceType Type, DateTime StartDate, DateTime EndDate, HalfDay Half, string? Note)> Items, int Skipped) ToAbsences(LegacyData data)
    {
        var items = new List<(string, AbsenceType, DateTime, DateTime, HalfDay, string?)>();
        var skipped = 0;
        // Duplicates are removed on employee number, start and end dates, reason and type, and the
        // first occurrence wins. Notes and times of day are ignored, and employee numbers are
        // compared exactly, with no trimming or case folding.
        foreach (var source in (data.Absences ?? Array.Empty<LegacyAbsence>())
                         .DistinctBy(a => (a.EmployeeNumber, Start: a.StartDate.Date, End: a.EndDate.Date, a.ReasonId, a.TypeId)))
        {
            // Reason 1 and any id outside 0–8 map to null, so those absences are skipped. Reasons
            // 3 and 6 both become Exceptional.
            var reason = source.ReasonId switch
            {
                0 => (AbsenceType?)AbsenceType.Sickness,
                2 => AbsenceType.Authorized,
                3 => AbsenceType.Exceptional,
                4 or 7 or 8 => AbsenceType.Other,
                5 => AbsenceType.Maternity,
                6 => AbsenceType.Exceptional,
                _ => null
            };
            // A reversed period is skipped and counted; a start and end on the same day is
            // accepted.
            if (reason is null || source.EndDate.Date < source.StartDate.Date)
            {
                skipped++;
                continue;
            }
            // The half-day flag applies only to single-day absences: type 2 gives morning and type
            // 3 afternoon. On longer absences the type is ignored.
            var half = source.StartDate.Date == source.EndDate.Date
                ? (source.TypeId switch { 2 => HalfDay.Morning, 3 => HalfDay.Afternoon, _ => HalfDay.None })
                : HalfDay.None;
            items.Add((source.EmployeeNumber, reason.Value, source.StartDate.Date, source.EndDate.Date, half,
                string.IsNullOrWhiteSpace(source.Note) ? null : source.Note!.Trim()));
        }
        return (items, skipped);
    }

    // ----- Prêts -----
    public static (IReadOnlyList<(string EmployeeNumber, LoanType Type, DateTime EncodedOn, decimal Amount, int InstalmentCount, DateTime FirstInstalmentDate, bool AutomaticInstalment, string? Note)> Items, int Skipped) ToLoans(LegacyData data, DateTime firstInstalment)
    {
        var items = new List<(string, LoanType, DateTime, decimal, int, DateTime, bool, string?)>();
        var skipped = 0;
        foreach (var source in data.Loans ?? Array.Empty<LegacyLoan>())
        {
            // The remaining balance, not the original amount, becomes the imported amount; the
            // original only appears in the note.
            var remainder = Money(source.Rest);
            // Refunded loans, loans with nothing left to pay and loan types other than 1 or 2 are
            // skipped and counted.
            if (source.IsRefunded || remainder <= 0 || source.TypeId is not (1 or 2))
            {
                skipped++;
                continue;
            }
            var instalment = Money(source.Monthly);
            // Example: 1,250.00 remaining at 300.00 a month gives ceil(4.17) = 5 instalments. With
            // no monthly amount, the recorded month count is used, with a minimum of 1. The count
            // is clamped to 1–360 when the item is added.
            var count = instalment > 0 ? (int)Math.Ceiling(remainder / instalment) : Math.Max(1, source.Months);
            // l'échéancier repris commence à l'exercice d'ouverture : une date d'effet antérieure en est rapprochée
            var firstDue = source.StartDate is { } start && start.Date > firstInstalment
                ? new DateTime(start.Year, start.Month, 1) : firstInstalment;
            // A start date later than firstInstalment moves the first due date to the first day of
            // its month; otherwise the schedule begins at firstInstalment. The encoding date is
            // pulled back to that due date when it falls after it, and defaults to it when
            // missing, so the encoding date is never after the first instalment.
            var encodedOn = source.Date?.Date is { } recordedOn && recordedOn > firstDue ? firstDue : source.Date?.Date ?? firstDue;
            // The note formats both amounts with N2 under the current culture.
            items.Add((source.EmployeeNumber,
                source.TypeId == 2 ? LoanType.Advance : LoanType.Loan,
                encodedOn, remainder, Math.Clamp(count, 1, 360), firstDue, source.IsAutomatic,
                $"Repris de Smart-paie : montant initial {Money(source.Amount):N2} DH, reste dû {remainder:N2} DH."));
        }
        return (items, skipped);
    }

    // ----- Prêts habitat -----
    public static (IReadOnlyList<(string EmployeeNumber, HomeLoanType Type, decimal Amount, decimal AnnualRate, int InstalmentCount, DateTime FirstInstalment, string? Note)> Items, int Skipped) ToHomeLoans(LegacyData data)
    {
        var items = new List<(string, HomeLoanType, decimal, decimal, int, DateTime, string?)>();
        var skipped = 0;
        foreach (var source in data.HomeLoans ?? Array.Empty<LegacyHomeLoan>())
        {
            // A home loan is skipped and counted when it has no instalments, no first instalment
            // date, no positive amount or a type other than 1 or 2.
            if (source.Instalments <= 0 || source.FirstInstalment is not { } first || source.Amount <= 0 || source.TypeId is not (1 or 2))
            {
                skipped++;
                continue;
            }
            // The rate is rounded to four decimals and the amount to two; only the date part of
            // the first instalment is kept.
            items.Add((source.EmployeeNumber,
                source.TypeId == 2 ? HomeLoanType.Social : HomeLoanType.Standard,
                Money(source.Amount), Math.Round((decimal)source.Rate, 4), source.Instalments, first.Date,
                "Repris de Smart-paie."));
        }
        return (items, skipped);
    }

    // ----- Rubriques de gains -----
    public static IReadOnlyList<SaveEarningCommand> ToEarnings(LegacyData data, IEnumerable<string> usedCodes, IEnumerable<string> usedLabels)
    {
        // The sets are copies seeded with the caller's existing codes and labels, so the caller's
        // collections stay unchanged. They block clashes with existing headings and with earlier
        // rows of this same batch. Codes are compared ordinally and labels with the current
        // culture, both ignoring case.
        var codes = new HashSet<string>(usedCodes, StringComparer.OrdinalIgnoreCase);
        var labels = new HashSet<string>(usedLabels, StringComparer.CurrentCultureIgnoreCase);
        var commands = new List<SaveEarningCommand>();
        foreach (var source in data.Earnings ?? Array.Empty<LegacyEarning>())
        {
            // A blank name or an already used label skips the record silently; the record is not
            // counted.
            if (string.IsNullOrWhiteSpace(source.Name) || !labels.Add(source.Name.Trim()))
                continue;
            var taxableAmount = Money(source.TaxableStart);
            // A record that is not income-taxable is Exempt. A positive taxable start makes it
            // Partial with that amount, and anything else is Taxable.
            var taxRegime = !source.IsIncomeTaxable ? TaxRegime.Exempt : taxableAmount > 0 ? TaxRegime.Partial : TaxRegime.Taxable;
            // avantage en nature d'abord
            var kind = source.IsBenefitInKind ? EarningKind.BenefitInKind : source.TypeId == 2 ? EarningKind.Bonus : EarningKind.Indemnity;
            // The percentage of base is passed only when it is positive, otherwise as null. The
            // CNSS regime is Taxable only when the record is CNSS-taxable and not CNSS-excluded.
            commands.Add(new SaveEarningCommand(null, UniqueCode(source.Name, codes), source.Name.Trim(), kind,
                source.PercentOfBase > 0 ? Math.Round((decimal)source.PercentOfBase, 4) : null,
                0, source.IsProportion,
                taxRegime,
                taxRegime == TaxRegime.Partial ? taxableAmount : 0,
                source.IsCnssTaxable && !source.IsCnssExcluded ? TaxRegime.Taxable : TaxRegime.Exempt,
                0,
                source.IsSeniorityBase,
                source.AccountingAccount, source.EdiCode, true));
        }
        return commands;
    }

    // ----- Rubriques de retenues -----
    public static IReadOnlyList<SaveFundCommand> ToFunds(LegacyData data, IEnumerable<string> usedCodes, IEnumerable<string> usedLabels)
    {
        var codes = new HashSet<string>(usedCodes, StringComparer.OrdinalIgnoreCase);
        var labels = new HashSet<string>(usedLabels, StringComparer.CurrentCultureIgnoreCase);
        var commands = new List<SaveFundCommand>();
        foreach (var source in data.Funds ?? Array.Empty<LegacyFund>())
        {
            // Same label rule as for earnings: blank or duplicate names are skipped without being
            // counted.
            if (string.IsNullOrWhiteSpace(source.Name) || !labels.Add(source.Name.Trim()))
                continue;
            // Rates are rounded to four decimals. The limit is rounded to money first and then
            // clamped to 0–100, so 150 becomes 100 and a negative value becomes 0.
            commands.Add(new SaveFundCommand(null, UniqueCode(source.Name, codes), source.Name.Trim(),
                Math.Round((decimal)source.EmployeeRate, 4), Money(source.EmployeeAmount),
                Math.Round((decimal)source.EmployerRate, 4), Money(source.EmployerAmount),
                source.DeductibleFromTax, Math.Clamp(Money(source.Limit), 0, 100), source.DeductedFromNet,
                source.IsRetirement,
                source.EmployeeAccount, source.EmployerAccount, source.ExpenseAccount, true));
        }
        return commands;
    }

    // ----- Profils de temps de travail -----
    public static IReadOnlyList<SaveProfileCommand> ToProfiles(LegacyData data, IEnumerable<string> usedNames)
    {
        var names = new HashSet<string>(usedNames, StringComparer.CurrentCultureIgnoreCase);
        var commands = new List<SaveProfileCommand>();
        foreach (var source in data.Profiles ?? Array.Empty<LegacyProfile>())
        {
            // Duplicate profile names, compared ignoring case in the current culture, are skipped.
            if (!names.Add(source.Name.Trim()))
                continue;
            var days = new List<DayStatus>();
            // Each day's hours give its status: 0 or less is Off, below 2 is a half day (1.5 →
            // HalfDay) and 2 or more is a full day.
            days.AddRange(source.WeekHours.Select(h => h <= 0 ? DayStatus.Off : h < 2 ? DayStatus.HalfDay : DayStatus.FullDay));
            // Days per month are clamped to 1–31 and hours per day to 0.5–24. Regularization type
            // 1 becomes Cumulative and any other value Annual.
            commands.Add(new SaveProfileCommand(null, source.Name.Trim(), false,
                Math.Clamp((decimal)source.DaysPerMonth, 1, 31),
                Math.Clamp((decimal)source.HoursPerDay, 0.5m, 24),
                days,
                source.SeniorityAuto, source.OvertimeAuto,
                source.RegularizationTypeId == 1 ? RegularizationMode.Cumulative : RegularizationMode.Annual,
                NetRounding.Unit, null));
        }
        return commands;
    }

    // ----- Utilitaires -----
    private static string UniqueCode(string name, HashSet<string> taken)
    {
        // FormD decomposition splits accented letters into a base letter plus combining marks. The
        // marks are not letters, so they are dropped, and only ASCII letters, digits and spaces
        // survive (&& binds tighter than ||). Example: "Prime d'ancienneté" gives
        // "PRIME_DANCIENNETE".
        var basis = new string(name.Normalize(NormalizationForm.FormD).Where(c => char.IsLetterOrDigit(c) && c < 128 || c == ' ').ToArray())
            .Trim().ToUpperInvariant().Replace(' ', '_');
        // A name with nothing usable falls back to "RUBRIQUE". The root is cut to 26 characters,
        // and a numeric suffix may lengthen it afterwards.
        var root = basis.Length == 0 ? "RUBRIQUE" : basis[..Math.Min(basis.Length, 26)];
        var code = root;
        var n = 2;
        // Add both tests and reserves the code. If PRIME is taken, PRIME_2 is tried next, then
        // PRIME_3, and so on.
        while (!taken.Add(code))
            code = $"{root}_{n++}";
        return code;
    }

    /// <summary>
    /// Midpoint example: 2.345 becomes 2.35, where banker's rounding would give 2.34. The decimal
    /// conversion throws for NaN, infinity or values beyond the decimal range.
    /// </summary>
    private static decimal Money(double value) =>
        Math.Round((decimal)value, 2, MidpointRounding.AwayFromZero);

    /// <summary>Communes Smart-paie réellement utilisées (par les salariés ou par l'entreprise).</summary>
    public static IReadOnlyList<LegacyMunicipality> UsedMunicipalities(LegacyData data)
    {
        // Ids come from every employee plus the company; null ids are discarded.
        var used = data.Employees.Select(e => e.MunicipalityId).Append(data.Company.MunicipalityId).Where(id => id.HasValue).Select(id => id!.Value).ToHashSet();
        var kept = new List<LegacyMunicipality>();
        // A used municipality is kept only if its code, name and city name are all non-blank.
        kept.AddRange(data.Municipalities.Where(m => used.Contains(m.Id) && !string.IsNullOrWhiteSpace(m.Code) && !string.IsNullOrWhiteSpace(m.Name) && !string.IsNullOrWhiteSpace(m.CityName)));
        return kept;
    }

    /// <summary>Commune du siège de l'entreprise, s'il y en a une.</summary>
    public static LegacyMunicipality? CompanyMunicipality(LegacyData data)
    {
        // Unlike UsedMunicipalities, no field is checked here. The result is null when the company
        // has no id or when the id is not in the list.
        if (data.Company.MunicipalityId is not { } id)
            return null;
        return data.Municipalities.FirstOrDefault(m => m.Id == id);
    }

    /// <summary>Messages sur les données non reprises.</summary>
    public static IReadOnlyList<string> NotTakenOver(LegacyData data)
    {
        var messages = new List<string>();
        // The list always holds this one fixed message.
        messages.Add("Les bulletins non validés de Smart-paie ne sont repris qu'en brouillon (avance, indemnités et organismes saisis) : à calculer dans Nova ; leurs chiffres ne sont pas repris.");
        return messages;
    }

    // ----- Référentiels alignés -----
    public static Sex? Sex(int? id) => id switch { 1 => Domain.Enums.Sex.Male, 2 => Domain.Enums.Sex.Female, _ => null };
    /// <summary>
    /// The id is cast directly, so the numbers 1–4 must match the enum's member values; null or any
    /// other number gives null. The same holds for the next two mappings.
    /// </summary>
    public static MaritalStatus? Marital(int? id) => id is >= 1 and <= 4 ? (MaritalStatus)id! : null;
    public static ContractType? Contract(int? id) => id is >= 1 and <= 12 ? (ContractType)id! : null;
    public static EmployeeSituation? Situation(int? id) => id is >= 1 and <= 10 ? (EmployeeSituation)id! : null;
    /// <summary>
    /// Unlike the other mappings, 0 is a valid id here.
    /// </summary>
    public static PaymentFrequency? Frequency(int? id) => id switch
    {
        0 => Domain.Enums.PaymentFrequency.Weekly, 1 => Domain.Enums.PaymentFrequency.Fortnightly,
        2 => Domain.Enums.PaymentFrequency.Monthly, 3 => Domain.Enums.PaymentFrequency.Daily,
        _ => null
    };
    public static PaymentMethod? Payment(string? name, string? account)
    {
        // Matching is by lowercase substrings, tested in this order, so a name containing "vir"
        // wins over the others. "Chèque" contains both "ch" and "que" and becomes Cheque. When
        // nothing matches, a non-blank account implies a transfer.
        var text = (name ?? string.Empty).ToLowerInvariant();
        if (text.Contains("vir")) return Domain.Enums.PaymentMethod.Transfer;
        if (text.Contains("ch") && text.Contains("que")) return Domain.Enums.PaymentMethod.Cheque;
        if (text.Contains("esp")) return Domain.Enums.PaymentMethod.Cash;
        return string.IsNullOrWhiteSpace(account) ? null : Domain.Enums.PaymentMethod.Transfer;
    }

    /// <summary>Forme juridique ; la codification Smart-paie est alignée sur celle de l'application.</summary>
    public static LegalStatus? LegalStatus(int? id) => id is >= 1 and <= 8 ? (LegalStatus)id! : null;

    private static string? Join(string? first, string? second)
    {
        // Blank parts are dropped and the rest joined with one space, without trimming. When both
        // parts are blank the result is null rather than an empty string.
        var joined = string.Join(" ", new[] { first, second }.Where(s => !string.IsNullOrWhiteSpace(s)));
        return joined.Length == 0 ? null : joined;
    }

    /// <summary>Anonymise un salarié tout en gardant un numéro et un nom uniques.</summary>
    private static EmployeeImportRow Anonymize(EmployeeImportRow row, int index)
    {
        // Numbers above 9999 simply take more digits. The birth year is kept and moved to 1 July.
        // A bank account is replaced only if one was present, and the tax, PPR and residence
        // permit numbers are cleared.
        var suffix = index.ToString("0000");
        return row with
        {
            LastName = "Nom" + suffix, FirstName = "Prenom" + suffix,
            NationalId = $"TS{index:000000}", CnssNumber = $"9{index:00000000}",
            TaxId = null, PprNumber = null, ResidencePermit = null,
            BirthDate = row.BirthDate is { } b ? new DateTime(b.Year, 7, 1) : null,
            AddressLine = "Adresse de test", ZipCode = null,
            Rib = string.IsNullOrWhiteSpace(row.Rib) ? null : $"0000000000000000{index:00000000}",
            Phone = null, Email = null
        };
    }

    /// <summary>
    /// The key uses the trimmed, invariant upper-cased employee number, the date part of the
    /// exercise start, the month and the raw order; it must stay identical to the key built in
    /// ToPayslipRows. Amounts are rounded to money.
    /// </summary>
    internal static ILookup<(string, DateTime, int, int), LegacyPayslipItem> ItemLookup(IReadOnlyList<LegacyPayslipLine>? items) =>
        (items ?? Array.Empty<LegacyPayslipLine>()).ToLookup(
            i => (i.EmployeeNumber.Trim().ToUpperInvariant(), i.ExerciceStart.Date, i.Month, i.Order),
            i => new LegacyPayslipItem(i.Label, Money(i.Amount)));
}
