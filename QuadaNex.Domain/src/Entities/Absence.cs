/*
 * Models one employee's absence over whole days and validates every write. The constructor and
 * Update both go through Apply, which checks all inputs before assigning any, so a rejected change
 * leaves the entity as it was. Dates are stored without their time part, and Overlaps compares
 * whole days, counting both ends.
 */
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Domain.Entities;

/// <summary>
/// An absence: paid leave, public holiday, exceptional leave, sick leave or unpaid leave, one
/// employee, an interval.
/// </summary>
public sealed class Absence : CompanyScopedAggregateRoot
{
    public const int MaxNoteLength = 300;

    private Absence()
    {
    }

    public Absence(
        Guid companyId,
        Guid employeeId,
        AbsenceType type,
        DateTime startDate,
        DateTime endDate,
        HalfDay halfDay,
        string? note)
        : base(companyId)
    {
        Apply(employeeId, type, startDate, endDate, halfDay, note);
    }

    public static Absence Restore(Guid id, Guid companyId, Guid employeeId, AbsenceType type,
        DateTime startDate, DateTime endDate, HalfDay halfDay, string? note)
    {
        // Runs the same validation as a new absence, then replaces the identifier that the base
        // constructor generated with the stored one.
        return new Absence(companyId, employeeId, type, startDate, endDate, halfDay, note) { Id = id };
    }

    public Guid EmployeeId { get; private set; }
    public AbsenceType Type { get; private set; }
    public DateTime StartDate { get; private set; }

    /// <summary>Equal to <see cref="StartDate"/> for an absence of one day.</summary>
    public DateTime EndDate { get; private set; }

    public HalfDay HalfDay { get; private set; }
    public string? Note { get; private set; }

    /// <summary>Whether this kind of absence is paid.</summary>
    public bool IsPaid => Type is AbsenceType.PaidLeave or AbsenceType.Exceptional;

    /// <summary>Whether the absence intersects <paramref name="start"/>–<paramref name="end"/>.</summary>
    public bool Overlaps(DateTime start, DateTime end)
    {
        // Both ends count and times are ignored: an absence from 3 to 5 March overlaps a query
        // from 5 to 10 March, because 5 March ≤ 5 March.
        return start.Date <= EndDate && end.Date >= StartDate;
    }

    /// <summary>Rewrites the absence wholesale — each input is validated.</summary>
    public void Update(AbsenceType type, DateTime startDate, DateTime endDate, HalfDay halfDay, string? note)
    {
        Apply(EmployeeId, type, startDate, endDate, halfDay, note);
        // Called without a user, so UpdatedBy becomes null.
        MarkUpdated();
    }

    private void Apply(Guid employeeId, AbsenceType type, DateTime startDate, DateTime endDate,
        HalfDay halfDay, string? note)
    {
        if (employeeId == Guid.Empty)
        {
            throw new DomainException("The employee is required.");
        }

        // Rejects integers cast to either enum that match no defined member.
        if (!Enum.IsDefined(type) || !Enum.IsDefined(halfDay))
        {
            throw new DomainException("The absence type is invalid.");
        }

        if (endDate.Date < startDate.Date)
        {
            throw new DomainException("The end of the absence cannot be before its start.");
        }

        // A half day starting 2 June and ending 3 June is rejected, because a half day must fall
        // on a single date.
        if (halfDay != HalfDay.None && startDate.Date != endDate.Date)
        {
            throw new DomainException("A half-day absence covers a single day.");
        }

        // Length is measured before trimming, so surrounding spaces count toward the limit.
        if (note is not null && note.Length > MaxNoteLength)
        {
            throw new DomainException($"The note cannot exceed {MaxNoteLength} characters.");
        }

        EmployeeId = employeeId;
        Type = type;
        StartDate = startDate.Date;
        EndDate = endDate.Date;
        HalfDay = halfDay;
        // Notes that are only whitespace are stored as null.
        Note = string.IsNullOrWhiteSpace(note) ? null : note.Trim();
    }
}
