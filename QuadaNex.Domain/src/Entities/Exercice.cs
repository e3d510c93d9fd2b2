/*
 * Keeps a company's fiscal year: its dates cut to midnight, a label that defaults from the years
 * covered, and an open or closed status. The main constructor checks the dates before it builds
 * the label. The restore constructor runs that same check, then overwrites the id and status.
 * Reopen and Close flip the status, reject a call that would change nothing, and stamp the update.
 */
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Domain.Entities;

/// <summary>
/// One fiscal year of a company, with the dates it covers and whether it is
/// still open.
/// </summary>
public sealed class Exercice : CompanyScopedAggregateRoot
{
    public const int MaxLabelLength = 100;

    public string Label { get; private set; }
    public DateTime StartDate { get; private set; }
    public DateTime EndDate { get; private set; }
    public ExerciceStatus Status { get; private set; }

    public bool IsOpen => Status == ExerciceStatus.Open;

    private Exercice() { }

    public Exercice(Guid companyId, string label, DateTime startDate, DateTime endDate) : base(companyId)
    {
        // Both dates are cut to midnight before they are compared, so an end later on the same day
        // as the start still fails the check below.
        StartDate = startDate.Date;
        EndDate = endDate.Date;

        if (EndDate <= StartDate)
            throw new DomainException("Exercice end date must be after start date.");

        // A blank label falls back to DefaultLabel: 2023-07-01 to 2024-06-30 gives "Exercice
        // 2023/2024", and a calendar year gives "Exercice 2024". The length limit counts the
        // trimmed text.
        Label = string.IsNullOrWhiteSpace(label) ? DefaultLabel(StartDate, EndDate) : label.Trim();
        if (Label.Length > MaxLabelLength)
            throw new DomainException($"Exercice label cannot exceed {MaxLabelLength} characters.");

        Status = ExerciceStatus.Open;
    }

    /// <summary>Restores an exercice from a persisted row.</summary>
    public Exercice(Guid id, Guid companyId, string label, DateTime startDate, DateTime endDate, ExerciceStatus status)
        : this(companyId, label, startDate, endDate)
    {
        Id = id;
        // This replaces the Open status set by the chained constructor, so a restored closed year
        // stays closed.
        Status = status;
    }

    public static string DefaultLabel(DateTime startDate, DateTime endDate)
        => startDate.Year == endDate.Year
            ? $"Exercice {startDate.Year}"
            : $"Exercice {startDate.Year}/{endDate.Year}";

    /// <summary>Whether the exercice covers a given date.</summary>
    public bool Contains(DateOnly date)
        => date >= DateOnly.FromDateTime(StartDate) && date <= DateOnly.FromDateTime(EndDate);

    /// <summary>Whether the given date range lands on this exercice.</summary>
    public bool Overlaps(DateTime startDate, DateTime endDate)
        => startDate.Date <= EndDate && endDate.Date >= StartDate;

    public void Reopen()
    {
        // Reopening an open year throws rather than doing nothing, so the update stamp only moves
        // on a real change.
        if (IsOpen)
            throw new DomainException($"The exercice '{Label}' is already open.");

        Status = ExerciceStatus.Open;
        MarkUpdated();
    }

    public void Close()
    {
        if (!IsOpen)
            throw new DomainException($"The exercice '{Label}' is already closed.");

        Status = ExerciceStatus.Closed;
        MarkUpdated();
    }
}
