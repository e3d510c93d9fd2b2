using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Domain.Entities;

/// <summary>Un profil de paie : les paramètres de calcul, propres à la société.</summary>
public sealed class Profile : CompanyScopedAggregateRoot
{
    /// <summary>
    /// Both limits apply to the trimmed value, so surrounding spaces never count toward them.
    /// </summary>
    public const int MaxNameLength = 100;
    public const int MaxPayslipModelLength = 100;

    /// <summary>Titre du profil.</summary>
    public string Name { get; private set; } = default!;

    public bool IsDefault { get; private set; }

    /// <summary>Jours de travail d'un mois.</summary>
    public decimal DaysPerMonth { get; private set; }

    /// <summary>Heures de travail d'une journée.</summary>
    public decimal HoursPerDay { get; private set; }

    /// <summary>Semaine de travail — sept valeurs, du lundi au dimanche.</summary>
    public IReadOnlyList<DayStatus> WorkingWeek { get; private set; } = [];

    /// <summary>Ancienneté de service calculée automatiquement.</summary>
    public bool SeniorityAuto { get; private set; }

    /// <summary>Heures supplémentaires calculées automatiquement.</summary>
    public bool OvertimeAuto { get; private set; }

    /// <summary>Mode de régularisation de l'impôt dans la paye.</summary>
    public RegularizationMode Regularization { get; private set; }

    /// <summary>Arrondi du net à payer.</summary>
    public NetRounding Rounding { get; private set; }

    /// <summary>Le modèle de bulletin de paie que ce profil utilise — un nom de
    /// fichier. Vide quand le profil n'en désigne aucun.</summary>
    public string? PayslipModel { get; private set; }

    /// <summary>
    /// Parameterless constructor for materialization; it bypasses Apply, so no rule is checked on
    /// this path.
    /// </summary>
    private Profile() { }

    public Profile(
        Guid companyId,
        string name,
        bool isDefault,
        decimal daysPerMonth,
        decimal hoursPerDay,
        IReadOnlyList<DayStatus>? workingWeek,
        bool seniorityAuto,
        bool overtimeAuto,
        RegularizationMode regularization,
        NetRounding rounding)
        : base(companyId)
    {
        // Validation and assignment share one path with Update, so a new profile and an edited one
        // obey the same rules.
        Apply(name, isDefault, daysPerMonth, hoursPerDay, workingWeek, seniorityAuto, overtimeAuto, regularization, rounding);
    }

    /// <summary>
    /// Rebuilds a stored profile under its existing Id. It runs the public constructor, so stored
    /// data still has to pass every rule in Apply; the payslip model is set directly and is not
    /// checked by ChangePayslipModel.
    /// </summary>
    public static Profile Restore(
        Guid id,
        Guid companyId,
        string name,
        bool isDefault,
        decimal daysPerMonth,
        decimal hoursPerDay,
        IReadOnlyList<DayStatus>? workingWeek,
        bool seniorityAuto,
        bool overtimeAuto,
        RegularizationMode regularization,
        NetRounding rounding,
        string? payslipModel = null)
        => new(companyId, name, isDefault, daysPerMonth, hoursPerDay, workingWeek, seniorityAuto, overtimeAuto, regularization, rounding)
        {
            Id = id,
            PayslipModel = payslipModel,
        };

    /// <summary>Le profil créé avec une société.</summary>
    public static Profile CreateDefault(Guid companyId) => new(
        companyId, "Par défaut", true, 26m, 7.34m, null,
        seniorityAuto: true, overtimeAuto: true,
        RegularizationMode.Cumulative, NetRounding.Unit);

    /// <summary>
    /// Update never touches PayslipModel; ChangePayslipModel is its only setter after creation.
    /// </summary>
    public void Update(
        string name,
        bool isDefault,
        decimal daysPerMonth,
        decimal hoursPerDay,
        IReadOnlyList<DayStatus>? workingWeek,
        bool seniorityAuto,
        bool overtimeAuto,
        RegularizationMode regularization,
        NetRounding rounding)
    {
        Apply(name, isDefault, daysPerMonth, hoursPerDay, workingWeek, seniorityAuto, overtimeAuto, regularization, rounding);
        // Marked as updated only after Apply succeeds, so a rejected edit leaves both the values
        // and the update mark unchanged.
        MarkUpdated();
    }

    /// <summary>Choisit le modèle de bulletin que ce profil utilise. Le nom doit être
    /// un nom de fichier valide. Pas de modèle du tout (vide) est une valeur légitime.</summary>
    public void ChangePayslipModel(string? model)
    {
        // Null, empty and whitespace all become null, so "no model" is stored one way only; e.g. "
        // bulletin.docx " is kept as "bulletin.docx".
        string? trimmed = string.IsNullOrWhiteSpace(model) ? null : model.Trim();

        if (trimmed is not null && trimmed.Length > MaxPayslipModelLength)
            throw new DomainException($"The model name is limited to {MaxPayslipModelLength} characters.");

        // Rejects characters the current platform forbids in file names, which includes path
        // separators, so a model name cannot point into another folder.
        if (trimmed is not null && trimmed.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            throw new DomainException("The model name is not a valid file name.");

        PayslipModel = trimmed;
    }

    /// <summary>
    /// Only this profile's flag changes; nothing here clears the flag on other profiles of the same
    /// company.
    /// </summary>
    public void SetDefault(bool value)
    {
        IsDefault = value;
        MarkUpdated();
    }

    /// <summary>Le profil en données que le calcul de la paye utilise.</summary>
    public ProfileData ToData(bool hourlyPay = false) => new(
        DaysPerMonth, HoursPerDay, SeniorityAuto, OvertimeAuto, Regularization, Rounding, hourlyPay);

    /// <summary>
    /// Every check runs before the first assignment, so a failed call leaves the profile exactly as
    /// it was.
    /// </summary>
    private void Apply(
        string name,
        bool isDefault,
        decimal daysPerMonth,
        decimal hoursPerDay,
        IReadOnlyList<DayStatus>? workingWeek,
        bool seniorityAuto,
        bool overtimeAuto,
        RegularizationMode regularization,
        NetRounding rounding)
    {
        // Whitespace-only names fail, and the length limit applies after trimming.
        if (string.IsNullOrWhiteSpace(name) || name.Trim().Length > MaxNameLength)
            throw new DomainException($"The profile name is required ({MaxNameLength} characters maximum).");

        // Zero is excluded and 31 is allowed; fractional values such as 21.67 pass.
        if (daysPerMonth is <= 0 or > 31)
            throw new DomainException("The days per month must be between 0 and 31.");

        if (hoursPerDay is <= 0 or > 24)
            throw new DomainException("The hours per day must be between 0 and 24.");

        // Casting an undefined integer to an enum compiles, so out-of-range values are rejected
        // here rather than reaching the payroll calculation.
        if (!Enum.IsDefined(regularization))
            throw new DomainException("The regularization mode is invalid.");

        if (!Enum.IsDefined(rounding))
            throw new DomainException("The rounding is invalid.");

        // Une semaine de sept jours, du lundi au dimanche — ou rien, et la semaine
        // est de six jours pleins, dimanche en repos.
        List<DayStatus> week = workingWeek is { Count: 7 } ? workingWeek.ToList() : [
            DayStatus.FullDay, DayStatus.FullDay, DayStatus.FullDay,
            DayStatus.FullDay, DayStatus.FullDay, DayStatus.FullDay, DayStatus.Off,
        ];

        // A supplied seven-day list is copied, so later changes to the caller's list do not reach
        // the profile.
        if (week.Any(d => !Enum.IsDefined(d)))
            throw new DomainException("A day of the working week is invalid.");

        Name = name.Trim();
        IsDefault = isDefault;
        DaysPerMonth = daysPerMonth;
        HoursPerDay = hoursPerDay;
        WorkingWeek = week;
        SeniorityAuto = seniorityAuto;
        OvertimeAuto = overtimeAuto;
        Regularization = regularization;
        Rounding = rounding;
    }
}

/// <summary>Un jour férié, commun à la société.</summary>
public sealed class PublicHoliday : CompanyScopedAggregateRoot
{
    /// <summary>
    /// Applies to the trimmed label.
    /// </summary>
    public const int MaxLabelLength = 100;

    /// <summary>Libellé.</summary>
    public string Label { get; private set; } = default!;

    /// <summary>Début du jour ou des jours fériés.</summary>
    public DateTime StartDate { get; private set; }

    /// <summary>Fin du jour ou des jours fériés.</summary>
    public DateTime EndDate { get; private set; }

    private PublicHoliday() { }

    public PublicHoliday(Guid companyId, string label, DateTime startDate, DateTime endDate)
        : base(companyId)
    {
        Apply(label, startDate, endDate);
    }

    public static PublicHoliday Restore(Guid id, Guid companyId, string label, DateTime startDate, DateTime endDate)
        => new(companyId, label, startDate, endDate) { Id = id };

    public void Update(string label, DateTime startDate, DateTime endDate)
    {
        Apply(label, startDate, endDate);
        MarkUpdated();
    }

    private void Apply(string label, DateTime startDate, DateTime endDate)
    {
        if (string.IsNullOrWhiteSpace(label) || label.Trim().Length > MaxLabelLength)
            throw new DomainException($"The holiday label is required ({MaxLabelLength} characters maximum).");

        // Only the dates are compared, so a one-day holiday may have a start and end at different
        // times on the same day.
        if (endDate.Date < startDate.Date)
            throw new DomainException("The end of the holiday cannot be before its start.");

        Label = label.Trim();
        // The time of day is dropped, so StartDate and EndDate always hold midnight values.
        StartDate = startDate.Date;
        EndDate = endDate.Date;
    }
}

/// <summary>Un élément des tableaux de références de la société — commun à toutes ses fiches.</summary>
public sealed class ReferenceItem : CompanyScopedAggregateRoot
{
    public const int MaxLabelLength = 100;
    public const int MaxCodeLength = 20;

    /// <summary>Le tableau dont l'élément relève.</summary>
    public ReferenceKind Kind { get; private set; }

    /// <summary>Code de l'élément. Une commune a un code — c'est lui que la
    /// télédéclaration de l'IR transporte.</summary>
    public string? Code { get; private set; }

    /// <summary>Libellé de l'élément.</summary>
    public string Label { get; private set; } = default!;

    /// <summary>La ville d'une commune.</summary>
    public Guid? ParentId { get; private set; }

    private ReferenceItem() { }

    public ReferenceItem(Guid companyId, ReferenceKind kind, string? code, string label, Guid? parentId)
        : base(companyId)
    {
        // Kind is set only here and never changed by Update, since the rules in Apply depend on
        // it.
        Kind = kind;
        Apply(code, label, parentId);
    }

    public static ReferenceItem Restore(Guid id, Guid companyId, ReferenceKind kind, string? code, string label, Guid? parentId)
        => new(companyId, kind, code, label, parentId) { Id = id };

    public void Update(string? code, string label, Guid? parentId)
    {
        Apply(code, label, parentId);
        MarkUpdated();
    }

    private void Apply(string? code, string label, Guid? parentId)
    {
        if (string.IsNullOrWhiteSpace(label) || label.Trim().Length > MaxLabelLength)
            throw new DomainException($"The label is required ({MaxLabelLength} characters maximum).");

        // A code over the limit is rejected even when it will be stored as null because it is only
        // whitespace.
        if (code is not null && code.Trim().Length > MaxCodeLength)
            throw new DomainException($"The code is limited to {MaxCodeLength} characters.");

        // Une commune a une ville — et un code.
        if (Kind == ReferenceKind.Municipality)
        {
            if (string.IsNullOrWhiteSpace(code))
                throw new DomainException("The code of a municipality is required (it is used by the income tax e-declaration).");

            // Guid.Empty counts as missing. The existence or Kind of the parent is not checked
            // here.
            if (parentId is null || parentId == Guid.Empty)
                throw new DomainException("A municipality belongs to a city.");
        }
        else if (parentId is not null)
        {
            // Any non-null parent on a non-municipality is refused, Guid.Empty included.
            throw new DomainException("Only a municipality belongs to a city.");
        }

        // Blank codes are stored as null, so an item has either a trimmed code or none.
        Code = string.IsNullOrWhiteSpace(code) ? null : code.Trim();
        Label = label.Trim();
        ParentId = parentId;
    }
}
