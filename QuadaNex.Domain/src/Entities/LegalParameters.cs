using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Domain.Entities;

/// <summary>
/// A payroll calculation profile for a country, dated over a period.
/// </summary>
public sealed class LegalParameters : AggregateRoot
{
    public const int MaxCodeLength = 50;

    public string Code { get; private set; } = null!;
    public string Label { get; private set; } = null!;

    public DateTime ValidFrom { get; private set; }

    /// <summary>Null while the profile is current.</summary>
    public DateTime? ValidTo { get; private set; }

    /// <summary>The official text the profile comes from.</summary>
    public string? Source { get; private set; }

    public ParameterStatus Status { get; private set; }

    /// <summary>The rates the profile holds.</summary>
    public Domain.Payroll.LegalContent Content { get; private set; } = null!;

    // EF Core
    private LegalParameters() { }

    public LegalParameters(
        string code,
        string label,
        DateTime validFrom,
        DateTime? validTo,
        string? source,
        Domain.Payroll.LegalContent content)
    {
        // Whitespace alone is refused, and the length limit applies to the trimmed code, so
        // surrounding spaces never count against the 50 characters.
        if (string.IsNullOrWhiteSpace(code) || code.Trim().Length > MaxCodeLength)
        {
            throw new DomainException($"The legal parameter code is required ({MaxCodeLength} characters maximum).");
        }

        if (string.IsNullOrWhiteSpace(label))
        {
            throw new DomainException("The legal parameter label is required.");
        }

        // Only the day is compared: a profile may start and end on the same date, and the time of
        // day never decides validity.
        if (validTo is DateTime to && to.Date < validFrom.Date)
        {
            throw new DomainException("The end of validity cannot be before its start.");
        }

        ArgumentNullException.ThrowIfNull(content);
        // The content is checked before any field is assigned, so a rejected profile never holds a
        // partial state.
        Check(content);

        Code = code.Trim();
        Label = label.Trim();
        // Dates are kept without their time part, which lets AppliesOn and Overlaps compare whole
        // days.
        ValidFrom = validFrom.Date;
        ValidTo = validTo?.Date;
        Source = string.IsNullOrWhiteSpace(source) ? null : source.Trim();
        Content = content;
        // A new profile always starts as a draft; only MarkValidated moves it forward.
        Status = ParameterStatus.Draft;
    }

    /// <summary>Rebuilds a profile from persistence, whatever its stored status.</summary>
    public LegalParameters(
        Guid id,
        string code,
        string label,
        DateTime validFrom,
        DateTime? validTo,
        string? source,
        ParameterStatus status,
        Domain.Payroll.LegalContent content)
        : this(code, label, validFrom, validTo, source, content)
    {
        Id = id;
        // The chained constructor has already run every check and set Draft, so the stored status
        // overrides that default only after validation has passed.
        Status = status;
    }

    /// <summary>
    /// True when the profile covers the date — the link to the period a payslip
    /// is built on. Bounds are inclusive on both sides.
    /// </summary>
    public bool AppliesOn(DateTime date) =>
        date.Date >= ValidFrom && (ValidTo is null || date.Date <= ValidTo);

    /// <summary>
    /// True when this profile and the given range cover at least one common day.
    /// </summary>
    public bool Overlaps(DateTime from, DateTime? to) =>
        from.Date <= (ValidTo ?? DateTime.MaxValue) && (to?.Date ?? DateTime.MaxValue) >= ValidFrom;

    /// <summary>
    /// Marks the profile as validated as a whole.
    /// </summary>
    public void MarkValidated()
    {
        // Nothing here re-runs Check or looks at the current status; validation relies on the
        // content having been checked when it was set.
        Status = ParameterStatus.Validated;
        MarkUpdated();
    }

    /// <summary>
    /// Changing the dates leaves the status untouched, unlike Revise, so a validated profile stays
    /// validated after its validity moves.
    /// </summary>
    public void ChangeValidity(DateTime validFrom, DateTime? validTo)
    {
        if (validTo is DateTime to && to.Date < validFrom.Date)
        {
            throw new DomainException("The end of validity cannot be before its start.");
        }

        ValidFrom = validFrom.Date;
        ValidTo = validTo?.Date;
        MarkUpdated();
    }

    /// <summary>
    /// A correction of a mistyped rate goes back through validation.
    /// </summary>
    public void Revise(string label, string? source, Domain.Payroll.LegalContent content)
    {
        if (string.IsNullOrWhiteSpace(label))
        {
            throw new DomainException("The legal parameter label is required.");
        }

        ArgumentNullException.ThrowIfNull(content);
        Check(content);

        Label = label.Trim();
        Source = string.IsNullOrWhiteSpace(source) ? null : source.Trim();
        Content = content;
        // Any revision, even of the label or source alone, sends the profile back to Draft.
        Status = ParameterStatus.Draft;
        MarkUpdated();
    }

    /// <summary>
    /// What the validation step checks: the bands ascend, only the last one is
    /// open-ended, the rates are percentages, the thresholds are not negative.
    /// </summary>
    private static void Check(Domain.Payroll.LegalContent content)
    {
        var scale = content.IncomeTaxScale;

        if (scale.Count == 0)
        {
            throw new DomainException("The income tax scale needs at least one band.");
        }

        // Every band except the last needs an upper limit and the last must have none; a single
        // band is therefore an open band covering all income.
        if (scale.Take(scale.Count - 1).Any(b => b.UpTo is null) || scale[^1].UpTo is not null)
        {
            throw new DomainException("The last band of the income tax scale must have no upper limit, and only the last one.");
        }

        // The loop stops before the last band because its UpTo is null and it has no limit to
        // compare. With bands up to 2500, 4166 and open, only 4166 > 2500 is checked.
        for (var i = 1; i < scale.Count - 1; i++)
        {
            if (scale[i].UpTo <= scale[i - 1].UpTo)
            {
                throw new DomainException("The bands of the income tax scale must be in ascending order.");
            }
        }

        // A null UpTo makes "b.UpTo < 0" false, so the open last band passes this check.
        if (scale.Any(b => b.Rate is < 0 or > 100 || b.Deduction < 0 || b.UpTo < 0))
        {
            throw new DomainException("A band of the income tax scale is invalid.");
        }

        var social = content.Social;

        if (new[]
        {
            social.ShortTermEmployee, social.LongTermEmployee, social.JobLossEmployee,
            social.ShortTermEmployer, social.LongTermEmployer, social.JobLossEmployer,
            social.FamilyAllowances, social.Training,
            social.AmoEmployee, social.AmoEmployer, social.AmoSolidarity,
        }.Any(r => r is < 0 or > 100))
        {
            throw new DomainException("A CNSS or AMO rate must be between 0 and 100 %.");
        }

        if (social.MonthlyCeiling <= 0)
        {
            throw new DomainException("The CNSS ceiling must be positive.");
        }

        // The CSS rule and the SMIG are optional; they are checked only when present.
        if (content.Css is { } css
            && (css.Rate is < 0 or > 100 || css.MonthlyNetThreshold < 0))
        {
            throw new DomainException("The CSS rule is invalid.");
        }

        if (content.FamilyDeduction.AnnualPerDependant < 0 || content.FamilyDeduction.MaxDependants < 0)
        {
            throw new DomainException("The family deduction is invalid.");
        }

        // An empty list of professional expense rules, or an empty list of seniority brackets,
        // passes.
        if (content.ProfessionalExpenses.Any(r => r.Rate is < 0 or > 100 || r.AnnualCap < 0))
        {
            throw new DomainException("A professional expenses rule is invalid.");
        }

        if (content.Smig is { } smig && (smig.HourlyRate <= 0 || smig.MonthlyHours <= 0))
        {
            throw new DomainException("The SMIG needs a positive hourly rate and monthly hours.");
        }

        if (content.Seniority.Any(b => b.OverYears < 0 || b.Rate is < 0 or > 100))
        {
            throw new DomainException("A seniority bracket is invalid.");
        }
    }
}
