/*
 * Models one calendar month of a company's fiscal year. A period starts open and moves between
 * open and closed through Close and Reopen, each of which refuses a call that would not change the
 * status. Start date, end date and the French label are all derived from Year and Month rather
 * than stored. Restore reuses the validating constructor, then overwrites the id and the status.
 */
using System.Globalization;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Domain.Entities;

/// <summary>
/// One month of a fiscal year, to pay the employees.
/// </summary>
public sealed class Period : CompanyScopedAggregateRoot
{
    public Guid ExerciceId { get; private set; }

    public int Year { get; private set; }
    public int Month { get; private set; }

    /// <summary>
    /// Order of the month inside the fiscal year, starting at 1.
    /// </summary>
    public int Sequence { get; private set; }

    public PeriodStatus Status { get; private set; }

    public bool IsOpen => Status == PeriodStatus.Open;

    public DateTime StartDate => new(Year, Month, 1);
    /// <summary>
    /// Taking the first of the next month and stepping back one day gives the last day: February
    /// 2024 ends on the 29th, and December rolls into January of the next year before stepping back
    /// to the 31st.
    /// </summary>
    public DateTime EndDate => new DateTime(Year, Month, 1).AddMonths(1).AddDays(-1);

    // EF Core
    private Period() { }

    public Period(Guid companyId, Guid exerciceId, int year, int month, int sequence)
        : base(companyId)
    {
        if (exerciceId == Guid.Empty)
        {
            throw new DomainException("ExerciceId is required.");
        }

        if (month is < 1 or > 12)
        {
            throw new DomainException("The month must be between 1 and 12.");
        }

        if (year < 1900 || year > 2200)
        {
            throw new DomainException("The year is invalid.");
        }

        if (sequence < 1)
        {
            throw new DomainException("The sequence must be positive.");
        }

        ExerciceId = exerciceId;
        Year = year;
        Month = month;
        Sequence = sequence;
        // A new period always starts open; only Restore can produce a closed one without going
        // through Close.
        Status = PeriodStatus.Open;
    }

    /// <summary>
    /// Rebuilds a period from persistence, with its stored status.
    /// </summary>
    public static Period Restore(
        Guid id,
        Guid companyId,
        Guid exerciceId,
        int year,
        int month,
        int sequence,
        PeriodStatus status) =>
        new(companyId, exerciceId, year, month, sequence) { Id = id, Status = status };

    /// <summary>The month as the payroll file writes it: "novembre 2026".</summary>
    public string Label =>
        new DateTime(Year, Month, 1)
            .ToString("MMMM yyyy", CultureInfo.GetCultureInfo("fr-FR"));

    public void Close()
    {
        if (!IsOpen)
        {
            throw new DomainException($"The period {Label} is already closed.");
        }

        Status = PeriodStatus.Closed;
        MarkUpdated();
    }

    public void Reopen()
    {
        if (IsOpen)
        {
            throw new DomainException($"The period {Label} is already open.");
        }

        Status = PeriodStatus.Open;
        MarkUpdated();
    }
}
