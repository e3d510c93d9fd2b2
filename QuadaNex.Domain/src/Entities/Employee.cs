/*
 * Holds one employee of a company: identity data, payment settings, labels, external identifiers,
 * a CIMR affiliation, an opening leave balance and three dated histories (contracts, salary
 * revisions, family situations). A new hire comes from the public constructor, which checks the
 * number and sends the names through UpdateIdentity. Stored employees are rebuilt through Restore,
 * which assigns values as given. The change methods check their input, write, and call
 * MarkUpdated. ContractOn, SalaryOn and FamilyOn read the histories back by picking the latest
 * entry that applies on a given day.
 */
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Domain.Entities;

/// <summary>Root of the Employees aggregate. Owns its contracts, salary and family situation revisions.</summary>
public sealed class Employee : CompanyScopedAggregateRoot
{
    /// <summary>
    /// The limit applies to the trimmed first and last names in UpdateIdentity, so surrounding
    /// spaces do not count.
    /// </summary>
    public const int MaxNameLength = 100;

    /// <summary>
    /// Only the constructors and Restore assign it; the public constructor stores it trimmed.
    /// </summary>
    public string Number { get; private set; } = string.Empty;

    public string FirstName { get; private set; } = string.Empty;

    public string LastName { get; private set; } = string.Empty;

    /// <summary>
    /// Kept without a time part; UpdateIdentity requires it to fall strictly before HireDate.
    /// </summary>
    public DateTime? BirthDate { get; private set; }

    public Sex? Sex { get; private set; }

    /// <summary>
    /// The optional text fields set through UpdateIdentity are stored trimmed, and a null or
    /// whitespace-only input becomes null (see Clean).
    /// </summary>
    public string? Nationality { get; private set; }

    /// <summary>
    /// Stored trimmed and upper-cased with the invariant culture.
    /// </summary>
    public string? NationalId { get; private set; }

    public string? CnssNumber { get; private set; }

    public string? PprNumber { get; private set; }

    public string? TaxId { get; private set; }

    public string? ResidencePermit { get; private set; }

    public Address? Address { get; private set; }

    public string? Phone { get; private set; }

    public string? Email { get; private set; }

    public string? Department { get; private set; }

    public string? JobTitle { get; private set; }

    public BankAccount? BankAccount { get; private set; }

    /// <summary>How the net pay reaches the employee (cash, cheque, transfer).</summary>
    public PaymentMethod PaymentMethod { get; private set; } = PaymentMethod.Transfer;

    /// <summary>
    /// When filled through ReplaceOtherIdentifiers, each entry has a non-empty label and number of
    /// at most 50 characters, and labels are unique ignoring case.
    /// </summary>
    private readonly List<OtherIdentifier> _otherIdentifiers = [];

    /// <summary>Identifiers kept by another body (the pension fund, an association).</summary>
    public IReadOnlyList<OtherIdentifier> OtherIdentifiers => _otherIdentifiers;

    /// <summary>
    /// When filled through ReplaceTags, it holds at most MaxTags entries, each non-empty, at most
    /// MaxTagLength long, free of commas, quotes and backslashes, and unique ignoring case under
    /// the current culture.
    /// </summary>
    private readonly List<string> _tags = [];

    /// <summary>Free labels used to group employees outside the organisation.</summary>
    public IReadOnlyList<string> Tags => _tags;

    /// <summary>CIMR affiliation of the employee, when it has one.</summary>
    public CimrAffiliation? Cimr { get; private set; }

    /// <summary>Leave balance at the date QuadaNex takes over.</summary>
    public LeaveOpening? LeaveOpening { get; private set; }

    /// <summary>
    /// Stored as a date only; Terminate and UpdateIdentity compare against it.
    /// </summary>
    public DateTime HireDate { get; private set; }

    /// <summary>
    /// Set once, by Terminate; IsActive is derived from it.
    /// </summary>
    public DateTime? TerminationDate { get; private set; }

    /// <summary>
    /// Starts as Working for a new hire, becomes Outgoing in Terminate, and moves between Working
    /// and the stoppage values in FollowStoppage.
    /// </summary>
    public EmployeeSituation Situation { get; private set; }

    /// <summary>Optimistic concurrency token.</summary>
    public string? Etag { get; private set; }

    /// <summary>
    /// AddContract keeps these from overlapping, with an open-ended contract counted as running to
    /// DateTime.MaxValue.
    /// </summary>
    private readonly List<Contract> _contracts = [];

    public IReadOnlyList<Contract> Contracts => _contracts;

    /// <summary>
    /// The add and replace methods allow at most one revision per effective date.
    /// </summary>
    private readonly List<SalaryRevision> _salaries = [];

    public IReadOnlyList<SalaryRevision> Salaries => _salaries;

    private readonly List<FamilySituation> _families = [];

    public IReadOnlyList<FamilySituation> Families => _families;

    /// <summary>
    /// Last name first, then first name, separated by one space.
    /// </summary>
    public string FullName => $"{LastName} {FirstName}";

    public bool IsActive => TerminationDate is null;

    private Employee() { }

    /// <summary>
    /// HireDate is assigned before UpdateIdentity runs because UpdateIdentity checks the birth date
    /// against it. Here the birth date is null, so that check passes. Every optional identity field
    /// ends up null and Situation is Working.
    /// </summary>
    public Employee(Guid companyId, string number, string firstName, string lastName, DateTime hireDate)
        : base(companyId)
    {
        // A whitespace-only number counts as missing.
        if (string.IsNullOrWhiteSpace(number))
            throw new DomainException("The employee number is required.");

        Number = number.Trim();
        HireDate = hireDate.Date;
        Situation = EmployeeSituation.Working;
        UpdateIdentity(firstName, lastName, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
    }

    /// <summary>
    /// Rebuilds a stored employee as is: no validation, trimming or date truncation is applied.
    /// Null optional collections become empty lists, and this is the only place Etag is assigned.
    /// </summary>
    public static Employee Restore(
        Guid id, Guid companyId, string number,
        string firstName, string lastName, DateTime? birthDate, Sex? sex, string? nationality, string? nationalId,
        string? cnssNumber, string? pprNumber, string? taxId, string? residencePermit, Address? address, string? phone, string? email,
        string? department, string? jobTitle, BankAccount? bankAccount,
        DateTime hireDate, DateTime? terminationDate, EmployeeSituation situation,
        IEnumerable<Contract> contracts, IEnumerable<SalaryRevision> salaries, IEnumerable<FamilySituation> families, string etag,
        DateTime createdAt, DateTime updatedAt, string createdBy, string updatedBy,
        PaymentMethod paymentMethod = PaymentMethod.Transfer, IEnumerable<OtherIdentifier>? otherIdentifiers = null,
        CimrAffiliation? cimr = null, IEnumerable<string>? tags = null, LeaveOpening? leaveOpening = null)
    {
        // The private constructor hands the id and audit stamps to the base class, so the entity
        // keeps its stored identity and history.
        var employee = new Employee(id, createdAt, updatedAt, createdBy, updatedBy, companyId)
        {
            Number = number,
            FirstName = firstName,
            LastName = lastName,
            BirthDate = birthDate,
            Sex = sex,
            Nationality = nationality,
            NationalId = nationalId,
            CnssNumber = cnssNumber,
            PprNumber = pprNumber,
            TaxId = taxId,
            ResidencePermit = residencePermit,
            Address = address,
            Phone = phone,
            Email = email,
            Department = department,
            JobTitle = jobTitle,
            BankAccount = bankAccount,
            HireDate = hireDate,
            TerminationDate = terminationDate,
            Situation = situation,
            Etag = etag,
            PaymentMethod = paymentMethod
        };

        employee._contracts.AddRange(contracts);
        employee._salaries.AddRange(salaries);
        employee._families.AddRange(families);
        employee._otherIdentifiers.AddRange(otherIdentifiers ?? []);
        employee.Cimr = cimr;
        employee.LeaveOpening = leaveOpening;
        employee._tags.AddRange(tags ?? []);
        return employee;
    }

    private Employee(Guid id, DateTime createdAt, DateTime updatedAt, string createdBy, string updatedBy, Guid companyId)
        : base(id, companyId, createdAt, updatedAt, createdBy, updatedBy)
    {
    }

    /// <summary>
    /// Replaces every identity field in one call. Passing null for an optional argument clears that
    /// field, except situation, where null keeps the current value. Names are checked after
    /// trimming: a 101-character name fails, while the same name with extra spaces around it passes
    /// if its trimmed length is 100 or less.
    /// </summary>
    public void UpdateIdentity(
        string firstName, string lastName, DateTime? birthDate, Sex? sex, string? nationality, string? nationalId,
        string? cnssNumber, string? pprNumber, string? taxId, string? residencePermit, Address? address, string? phone, string? email,
        string? department, string? jobTitle, BankAccount? bankAccount, EmployeeSituation? situation)
    {
        if (string.IsNullOrWhiteSpace(firstName) || firstName.Trim().Length > MaxNameLength)
            throw new DomainException($"The first name is required ({MaxNameLength} characters maximum).");

        if (string.IsNullOrWhiteSpace(lastName) || lastName.Trim().Length > MaxNameLength)
            throw new DomainException($"The last name is required ({MaxNameLength} characters maximum).");

        // Both sides are dates, and equality fails: a birth date on the hire day is rejected.
        if (birthDate is { } birth && birth.Date >= HireDate)
            throw new DomainException("The birth date must be before the hire date.");

        // Enum.IsDefined rejects integers cast to Sex that match no declared member.
        if (sex is { } value && !Enum.IsDefined(value))
            throw new DomainException("The sex is invalid.");

        // An empty string passes and is stored as null. A whitespace-only string has a positive
        // length and no '@', so it is rejected.
        if (email is { Length: > 0 } && !email.Contains('@'))
            throw new DomainException("The e-mail address is invalid.");

        FirstName = firstName.Trim();
        LastName = lastName.Trim();
        BirthDate = birthDate?.Date;
        Sex = sex;
        Nationality = Clean(nationality);
        NationalId = Clean(nationalId)?.ToUpperInvariant();
        CnssNumber = Clean(cnssNumber);
        PprNumber = Clean(pprNumber);
        TaxId = Clean(taxId);
        ResidencePermit = Clean(residencePermit);
        Address = address;
        Phone = Clean(phone);
        Email = Clean(email);
        Department = Clean(department);
        JobTitle = Clean(jobTitle);
        BankAccount = bankAccount;

        // A null situation leaves Situation unchanged.
        if (situation is { } newSituation)
        {
            if (!Enum.IsDefined(newSituation))
                throw new DomainException("The situation is invalid.");

            Situation = newSituation;
        }

        MarkUpdated();
    }

    public void ChangePaymentMethod(PaymentMethod method)
    {
        if (!Enum.IsDefined(method))
            throw new DomainException("The payment method is invalid.");

        PaymentMethod = method;
        MarkUpdated();
    }

    /// <summary>
    /// Entries with both label and number blank are dropped. The rest are trimmed, with a null part
    /// becoming an empty string. For example, ("", "123") survives the filter and then fails the
    /// next check. Labels "Fund" and "fund" together fail the uniqueness check.
    /// </summary>
    public void ReplaceOtherIdentifiers(IEnumerable<OtherIdentifier> identifiers)
    {
        var values = identifiers
            .Where(i => !string.IsNullOrWhiteSpace(i.Label) || !string.IsNullOrWhiteSpace(i.Number))
            .Select(i => new OtherIdentifier(i.Label?.Trim() ?? string.Empty, i.Number?.Trim() ?? string.Empty))
            .ToList();

        if (values.Any(i => i.Label.Length == 0 || i.Number.Length == 0))
            throw new DomainException("An identifier needs its organisation and its number.");

        if (values.Any(i => i.Label.Length > 50 || i.Number.Length > 50))
            throw new DomainException($"An identifier is limited to {50} characters.");

        if (values.GroupBy(i => i.Label, StringComparer.OrdinalIgnoreCase).Any(g => g.Count() > 1))
            throw new DomainException("An organisation can only appear once.");

        // The list is cleared only after every check has passed.
        _otherIdentifiers.Clear();
        _otherIdentifiers.AddRange(values);
        MarkUpdated();
    }

    /// <summary>
    /// Blank and null tags are dropped after trimming, and later duplicates are skipped so the
    /// first spelling wins. The count limit applies after this deduplication: 12 inputs containing
    /// 3 case-insensitive repeats leave 9 tags, which is accepted.
    /// </summary>
    public void ReplaceTags(IEnumerable<string> tags)
    {
        var values = tags.Select(t => t?.Trim() ?? string.Empty).Where(t => t.Length > 0);
        var deduplicated = new List<string>();

        foreach (var value in values)
        {
            if (value.Length > MaxTagLength)
                throw new DomainException($"A label is limited to {MaxTagLength} characters.");

            if (value.Contains(',') || value.Contains('"') || value.Contains('\\'))
                throw new DomainException("A label cannot contain a comma, a quote or a backslash.");

            if (!deduplicated.Contains(value, StringComparer.CurrentCultureIgnoreCase))
                deduplicated.Add(value);
        }

        if (deduplicated.Count > MaxTags)
            throw new DomainException($"An employee has {MaxTags} labels at most.");

        _tags.Clear();
        _tags.AddRange(deduplicated);
        MarkUpdated();
    }

    public const int MaxTagLength = 30;

    /// <summary>Maximum number of labels on an employee.</summary>
    public const int MaxTags = 10;

    /// <summary>
    /// Null clears the affiliation. A non-null value is checked, and then a normalised copy is
    /// stored.
    /// </summary>
    public void ChangeCimr(CimrAffiliation? affiliation)
    {
        if (affiliation is not null)
        {
            if (affiliation.Category is < 0 or > 99)
                throw new DomainException("The CIMR category must be between 0 and 99.");

            if (!CimrAffiliation.AllowedRates.Contains(affiliation.Rate))
                throw new DomainException("The CIMR contribution rate is not one of those the CIMR accepts.");

            var member = affiliation.MemberNumber?.Trim();

            // The member number is optional. When given, it is trimmed and must be 1 to 9 ASCII
            // digits: "  0123 " is stored as "0123", and a blank value is stored as null.
            if (!string.IsNullOrEmpty(member) && (member.Length > 9 || !member.All(char.IsAsciiDigit)))
                throw new DomainException($"The CIMR member number is made of {9} digits at most.");

            // A year before 1950 is rejected; this also catches a default DateTime, whose year is
            // 1.
            if (affiliation.AffiliationDate.Year < 1950)
                throw new DomainException("The CIMR affiliation date is invalid.");

            // The with expression builds a new record, so the caller's instance is not changed.
            affiliation = affiliation with
            {
                MemberNumber = string.IsNullOrEmpty(member) ? null : member,
                AffiliationDate = affiliation.AffiliationDate.Date
            };
        }

        Cimr = affiliation;
        MarkUpdated();
    }

    /// <summary>
    /// Null clears the balance. Otherwise the date is truncated and the days are rounded to two
    /// decimals, with midpoints rounded away from zero: 2.345 becomes 2.35 and -2.345 becomes
    /// -2.35. The range check runs before rounding, so 365.004 is rejected.
    /// </summary>
    public void ChangeLeaveOpening(LeaveOpening? opening)
    {
        if (opening is not null)
        {
            if (opening.From.Year < 1950)
                throw new DomainException("The date of the opening leave balance is invalid.");

            if (opening.Days is < -365 or > 365)
                throw new DomainException("The opening leave balance must be between -365 and 365 days.");

            opening = new LeaveOpening(opening.From.Date, Math.Round(opening.Days, 2, MidpointRounding.AwayFromZero));
        }

        // When the stored value equals the new one under ==, including when both are null, nothing
        // is written and MarkUpdated is skipped.
        if (LeaveOpening == opening)
            return;

        LeaveOpening = opening;
        MarkUpdated();
    }

    /// <summary>
    /// The only check is against the termination date, comparing dates, so a hire date equal to the
    /// termination date passes.
    /// </summary>
    public void ChangeHireDate(DateTime hireDate)
    {
        if (TerminationDate is { } departure && hireDate.Date > departure.Date)
            throw new DomainException("The hire date cannot be after the termination date.");

        HireDate = hireDate.Date;
        MarkUpdated();
    }

    /// <summary>
    /// Rejects a contract whose closed date range touches any existing contract. For example, with
    /// 1 Jan to 31 Mar on file, a contract starting 31 Mar overlaps, while one starting 1 Apr does
    /// not. An open-ended contract on file blocks every later start. A blank regime becomes
    /// "DEFAULT"; otherwise the regime is trimmed and upper-cased.
    /// </summary>
    public Contract AddContract(ContractType type, DateTime startDate, DateTime? endDate, Guid profileId, PaymentFrequency frequency, string regime, bool hourlyPay = false)
    {
        if (!Enum.IsDefined(type) || !Enum.IsDefined(frequency))
            throw new DomainException("The contract type or payment frequency is invalid.");

        if (profileId == Guid.Empty)
            throw new DomainException("The payroll profile is required.");

        if (endDate is { } end && end.Date < startDate.Date)
            throw new DomainException("The contract end date cannot be before its start date.");

        var upper = endDate?.Date ?? DateTime.MaxValue;
        var overlaps = _contracts.Any(c => startDate.Date <= (c.EndDate?.Date ?? DateTime.MaxValue) && upper >= c.StartDate.Date);

        if (overlaps)
            throw new DomainException("This contract overlaps another contract of the employee.");

        var contract = new Contract(Guid.NewGuid(), type, startDate.Date, endDate?.Date, profileId, frequency, string.IsNullOrWhiteSpace(regime) ? "DEFAULT" : regime.Trim().ToUpperInvariant(), null, hourlyPay);
        _contracts.Add(contract);
        MarkUpdated();
        return contract;
    }

    public void ChangeContractProfile(Guid contractId, Guid profileId, string regime)
    {
        // Dates are not touched here, so the overlap rules kept by AddContract still hold. The
        // list slot is replaced with a modified copy.
        var index = _contracts.FindIndex(c => c.Id == contractId);

        if (index < 0)
            throw new DomainException("The contract does not exist.");

        if (profileId == Guid.Empty)
            throw new DomainException("The payroll profile is required.");

        _contracts[index] = _contracts[index] with { ProfileId = profileId, Regime = string.IsNullOrWhiteSpace(regime) ? "DEFAULT" : regime.Trim().ToUpperInvariant() };
        MarkUpdated();
    }

    /// <summary>
    /// Closes the first contract found with no end date, using the termination date and the cleaned
    /// reason. It then records the termination and sets Situation to Outgoing, after which
    /// FollowStoppage no longer changes the situation.
    /// </summary>
    public void Terminate(DateTime date, string? reason)
    {
        if (TerminationDate.HasValue)
            throw new DomainException("The employee has already left.");

        if (date.Date < HireDate)
            throw new DomainException("The termination date cannot be before the hire date.");

        var open = _contracts.FindIndex(c => c.EndDate is null);

        if (open >= 0)
        {
            // Both sides are dates here when the contract came through AddContract or
            // ReplaceContracts, which truncate StartDate.
            if (date.Date < _contracts[open].StartDate)
                throw new DomainException("The termination date cannot be before the start of the current contract.");

            _contracts[open] = _contracts[open] with { EndDate = date.Date, TerminationReason = Clean(reason) };
        }

        TerminationDate = date.Date;
        Situation = EmployeeSituation.Outgoing;
        MarkUpdated();
    }

    /// <summary>Returns the employee to work, or sets them on a stoppage from an absence that has just been approved.</summary>
    /// <returns><c>true</c> when the situation actually changed.</returns>
    public bool FollowStoppage(EmployeeSituation? stoppage)
    {
        // Acts only when the employee is Working or on one of these stoppages. A null argument
        // means a return to Working. For example, Sickness with null gives Working and returns
        // true, and Working with Sickness gives Sickness. From Outgoing, the method returns false
        // before the argument is checked.
        var stoppages = new[] { EmployeeSituation.Maternity, EmployeeSituation.Sickness, EmployeeSituation.WorkAccident };

        if (Situation != EmployeeSituation.Working && !stoppages.Contains(Situation))
            return false;

        var target = stoppage ?? EmployeeSituation.Working;

        if (stoppage is { } value && !stoppages.Contains(value))
            throw new DomainException("The situation is not a work stoppage.");

        if (target == Situation)
            return false;

        Situation = target;
        MarkUpdated();
        return true;
    }

    /// <summary>
    /// A zero salary is accepted. Dates are compared without time, so two revisions on the same day
    /// are refused.
    /// </summary>
    public SalaryRevision AddSalaryRevision(DateTime effectiveFrom, decimal baseSalary, string? reason)
    {
        if (baseSalary < 0)
            throw new DomainException("The salary cannot be negative.");

        if (_salaries.Any(s => s.EffectiveFrom.Date == effectiveFrom.Date))
            throw new DomainException("A salary revision already exists on this date.");

        var revision = new SalaryRevision(Guid.NewGuid(), effectiveFrom.Date, baseSalary, Clean(reason));
        _salaries.Add(revision);
        MarkUpdated();
        return revision;
    }

    public FamilySituation AddFamilySituation(DateTime effectiveFrom, MaritalStatus maritalStatus, int children, int dependants)
    {
        if (!Enum.IsDefined(maritalStatus))
            throw new DomainException("The marital status is invalid.");

        // Both counts must lie between 0 and 30 inclusive.
        if (children is < 0 or > 30 || dependants is < 0 or > 30)
            throw new DomainException("The number of children or dependants is invalid.");

        if (_families.Any(f => f.EffectiveFrom.Date == effectiveFrom.Date))
            throw new DomainException("A family situation already exists on this date.");

        var family = new FamilySituation(Guid.NewGuid(), effectiveFrom.Date, maritalStatus, children, dependants);
        _families.Add(family);
        MarkUpdated();
        return family;
    }

    /// <summary>
    /// Normalises each contract (fresh id for an empty one, dates truncated, regime defaulted and
    /// upper-cased), sorts by start date, then checks. The chaining rule is stricter than in
    /// AddContract. Every contract but the last needs an end date, and each start must fall
    /// strictly after the previous end. So 1 Jan to 31 Mar followed by 1 Apr passes, and followed
    /// by 31 Mar fails. An empty input clears all contracts.
    /// </summary>
    public void ReplaceContracts(IEnumerable<Contract> contracts)
    {
        var replaced = contracts
            .Select(c => c with { Id = c.Id == Guid.Empty ? Guid.NewGuid() : c.Id, StartDate = c.StartDate.Date, EndDate = c.EndDate?.Date, Regime = string.IsNullOrWhiteSpace(c.Regime) ? "DEFAULT" : c.Regime.Trim().ToUpperInvariant() })
            .OrderBy(c => c.StartDate)
            .ToList();

        foreach (var c in replaced)
        {
            if (!Enum.IsDefined(c.Type) || !Enum.IsDefined(c.Frequency))
                throw new DomainException("The contract type or payment frequency is invalid.");

            if (c.ProfileId == Guid.Empty)
                throw new DomainException("The payroll profile is required.");

            if (c.EndDate is { } endOfContract && endOfContract < c.StartDate)
                throw new DomainException("The contract end date cannot be before its start date.");
        }

        for (var i = 1; i < replaced.Count; i++)
        {
            if (replaced[i - 1].EndDate is not { } previousEnd || replaced[i].StartDate <= previousEnd)
                throw new DomainException("Contracts of an employee cannot overlap.");
        }

        _contracts.Clear();
        _contracts.AddRange(replaced);
        MarkUpdated();
    }

    /// <summary>
    /// Duplicate dates are found after truncation, so two revisions on the same day at different
    /// times conflict. The list is kept in input order; SalaryOn sorts when it reads.
    /// </summary>
    public void ReplaceSalaries(IEnumerable<SalaryRevision> salaries)
    {
        var replaced = salaries
            .Select(s => s with { Id = s.Id == Guid.Empty ? Guid.NewGuid() : s.Id, EffectiveFrom = s.EffectiveFrom.Date, Reason = Clean(s.Reason) })
            .ToList();

        if (replaced.Any(s => s.BaseSalary < 0))
            throw new DomainException("The salary cannot be negative.");

        if (replaced.GroupBy(s => s.EffectiveFrom).Any(g => g.Count() > 1))
            throw new DomainException("Two salary revisions have the same date.");

        _salaries.Clear();
        _salaries.AddRange(replaced);
        MarkUpdated();
    }

    /// <summary>
    /// Normalises the same way as ReplaceSalaries and applies the same ranges as
    /// AddFamilySituation.
    /// </summary>
    public void ReplaceFamilies(IEnumerable<FamilySituation> families)
    {
        var replaced = families
            .Select(f => f with { Id = f.Id == Guid.Empty ? Guid.NewGuid() : f.Id, EffectiveFrom = f.EffectiveFrom.Date })
            .ToList();

        if (replaced.Any(f => !Enum.IsDefined(f.MaritalStatus) || f.Children is < 0 or > 30 || f.Dependants is < 0 or > 30))
            throw new DomainException("The marital status, the number of children or of dependants is invalid.");

        if (replaced.GroupBy(f => f.EffectiveFrom).Any(g => g.Count() > 1))
            throw new DomainException("Two family situations have the same date.");

        _families.Clear();
        _families.AddRange(replaced);
        MarkUpdated();
    }

    /// <summary>Contract in force on the given day: among those covering it, the one that started last.</summary>
    public Contract? ContractOn(DateTime day) =>
        _contracts.Where(c => c.CoversDay(day)).OrderByDescending(c => c.StartDate).FirstOrDefault();

    /// <summary>
    /// Returns the latest revision effective on or before the day, or null before the first one.
    /// With revisions on 1 Jan and 1 Jul, 15 Mar yields the 1 Jan revision.
    /// </summary>
    public SalaryRevision? SalaryOn(DateTime day) =>
        _salaries.Where(s => s.EffectiveFrom.Date <= day.Date).OrderByDescending(s => s.EffectiveFrom).FirstOrDefault();

    /// <summary>
    /// Uses the same rule as SalaryOn: the latest situation effective on or before the day, or null
    /// when none is.
    /// </summary>
    public FamilySituation? FamilyOn(DateTime day) =>
        _families.Where(f => f.EffectiveFrom.Date <= day.Date).OrderByDescending(f => f.EffectiveFrom).FirstOrDefault();

    /// <summary>
    /// Turns null or whitespace-only input into null and trims everything else.
    /// </summary>
    private static string? Clean(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
