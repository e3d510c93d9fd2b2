using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Domain.Entities;

/// <summary>
/// An advance, a salary advance or an interest-free loan granted to an employee,
/// repaid, monthly, on his pay slip.
///
/// The last deduction is the residue. If it deducted the normal monthly, the
/// employee would end up owing a few cents — or being repaid them: 1000 DH over
/// seven months, six times 142.86 and once 142.84.
/// </summary>
public sealed class Loan : CompanyScopedAggregateRoot
{
    public const int MaxNoteLength = 300;

    public Guid EmployeeId { get; private set; }
    public LoanType Type { get; private set; }

    /// <summary>When the employee borrowed.</summary>
    public DateTime Date { get; private set; }

    public decimal Amount { get; private set; }

    /// <summary>Number of deductions: a cash advance takes 1, a loan takes more.</summary>
    public int Months { get; private set; }

    /// <summary>Month of the first deduction.</summary>
    public DateTime StartDate { get; private set; }

    public bool IsAutomatic { get; private set; }
    public string? Note { get; private set; }

    /// <summary>
    /// The monthly deduction, rounded; the rounding is absorbed by
    /// <see cref="InstalmentFor"/>, on the last deduction.
    /// </summary>
    public decimal Monthly => Money.Round(Amount / Months);

    // EF Core
    private Loan() { }

    public Loan(
        Guid companyId,
        Guid employeeId,
        LoanType type,
        DateTime date,
        decimal amount,
        int months,
        DateTime startDate,
        bool isAutomatic,
        string? note) : base(companyId)
    {
        // The constructor and Update share Apply, so a new loan and an edited loan obey the same
        // rules.
        Apply(employeeId, type, date, amount, months, startDate, isAutomatic, note);
    }

    /// <summary>Rebuilds a loan from persistence.</summary>
    public static Loan Restore(
        Guid id,
        Guid companyId,
        Guid employeeId,
        LoanType type,
        DateTime date,
        decimal amount,
        int months,
        DateTime startDate,
        bool isAutomatic,
        string? note) =>
        new(companyId, employeeId, type, date, amount, months, startDate, isAutomatic, note) { Id = id };

    public void Update(
        LoanType type,
        DateTime date,
        decimal amount,
        int months,
        DateTime startDate,
        bool isAutomatic,
        string? note)
    {
        // The employee cannot change on an update: the current EmployeeId is passed back in.
        Apply(EmployeeId, type, date, amount, months, startDate, isAutomatic, note);
        MarkUpdated();
    }

    /// <summary>What the employee still owes, given what has been repaid so far.</summary>
    public decimal Remaining(decimal repaid) => Math.Max(Amount - repaid, 0m);

    /// <summary>
    /// What <paramref name="periodEnd"/> deducts on account of this loan.
    ///
    /// Zero while the first deduction lies ahead, when the loan is manual or when
    /// nothing remains. The last instalment is what remains: a loan is fully
    /// repaid, not almost.
    /// </summary>
    public decimal InstalmentFor(DateTime periodEnd, decimal repaid)
    {
        var remaining = Remaining(repaid);

        // A manual loan deducts nothing here, so its repayment is left to the caller. A repaid
        // amount above Amount gives a remaining of zero, never a negative one.
        if (!IsAutomatic || StartDate.Date > periodEnd.Date || remaining <= 0)
        {
            return 0m;
        }

        // Once less than 1 DH above a full instalment is left, the whole remaining amount is
        // deducted, so no small residue is carried into another month. Over seven months, 1000
        // leaves 142.84 after six deductions of 142.86, and that last sum is taken in full.
        return remaining - Monthly >= 1m ? Monthly : remaining;
    }

    private void Apply(
        Guid employeeId,
        LoanType type,
        DateTime date,
        decimal amount,
        int months,
        DateTime startDate,
        bool isAutomatic,
        string? note)
    {
        if (employeeId == Guid.Empty)
        {
            throw new DomainException("The employee is required.");
        }

        if (!Enum.IsDefined(type))
        {
            throw new DomainException("The loan type is invalid.");
        }

        if (amount <= 0m)
        {
            throw new DomainException("The amount must be positive.");
        }

        // At least one month keeps Monthly from dividing by zero.
        if (months is < 1 or > 360)
        {
            throw new DomainException("The number of months must be between 1 and 360.");
        }

        if (startDate.Date < date.Date)
        {
            throw new DomainException("The first deduction cannot be before the date of the loan.");
        }

        if (note is not null && note.Length > MaxNoteLength)
        {
            throw new DomainException($"The note cannot exceed {MaxNoteLength} characters.");
        }

        EmployeeId = employeeId;
        Type = type;
        Date = date.Date;
        // The amount is rounded before it is stored, so Monthly and Remaining work on the rounded
        // figure.
        Amount = Money.Round(amount);
        Months = months;
        StartDate = startDate.Date;
        IsAutomatic = isAutomatic;
        Note = string.IsNullOrWhiteSpace(note) ? null : note.Trim();
    }
}
