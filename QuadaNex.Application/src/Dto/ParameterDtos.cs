using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Dto;

/// <summary>Profil de paie exposé à l'API (DTO record).</summary>
public sealed record ProfileDto(
    Guid Id,
    string Name,
    bool IsDefault,
    decimal DaysPerMonth,
    decimal HoursPerDay,
    IReadOnlyList<DayStatus> WorkingWeek,
    bool SeniorityAuto,
    bool OvertimeAuto,
    RegularizationMode Regularization,
    NetRounding Rounding,
    string? PayslipModel = null)
{
    /// <summary>Projette un <see cref="Profile"/> en <see cref="ProfileDto"/>.</summary>
    public static ProfileDto FromEntity(Profile p) => new(
        p.Id, p.Name, p.IsDefault, p.DaysPerMonth, p.HoursPerDay, p.WorkingWeek,
        p.SeniorityAuto, p.OvertimeAuto, p.Regularization, p.Rounding, p.PayslipModel);
}

/// <summary>Jour férié officiel exposé à l'API (DTO record).</summary>
public sealed record PublicHolidayDto(Guid Id, string Label, DateTime StartDate, DateTime EndDate)
{
    /// <summary>Projette un <see cref="PublicHoliday"/> en <see cref="PublicHolidayDto"/>.</summary>
    public static PublicHolidayDto FromEntity(PublicHoliday h) => new(h.Id, h.Label, h.StartDate, h.EndDate);
}

/// <summary>Élément du référentiel exposé à l'API (DTO record).</summary>
public sealed record ReferenceItemDto(Guid Id, ReferenceKind Kind, string Code, string? Label, Guid? ParentId)
{
    /// <summary>Projette un <see cref="ReferenceItem"/> en <see cref="ReferenceItemDto"/>.</summary>
    public static ReferenceItemDto FromEntity(ReferenceItem i) => new(i.Id, i.Kind, i.Code, i.Label, i.ParentId);
}

/// <summary>Période de paie d'un exercice exposée à l'API (DTO record).</summary>
public sealed record PeriodDto(
    Guid Id,
    Guid ExerciceId,
    int Year,
    int Month,
    int Sequence,
    PeriodStatus Status,
    string Label,
    DateTime StartDate,
    DateTime EndDate)
{
    /// <summary>La période est-elle ouverte à la saisie ?</summary>
    public bool IsOpen => Status == PeriodStatus.Open;

    /// <summary>Projette un <see cref="Period"/> en <see cref="PeriodDto"/>.</summary>
    public static PeriodDto FromEntity(Period period) => new(
        period.Id, period.ExerciceId, period.Year, period.Month, period.Sequence,
        period.Status, period.Label, period.StartDate, period.EndDate);
}
