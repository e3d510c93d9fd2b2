using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.Payroll;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Domain.Entities;

/// <summary>
/// A loan an employee pays back by instalments taken off the pay each month,
/// on a plain amortising schedule. An employee with two loans out carries two
/// rows, and each is worked off on its own.
/// </summary>
public sealed class HomeLoan : CompanyScopedAggregateRoot
{
    public const int MaxLenderLength = 100;
    public const int MaxNoteLength = 300;

    /// <summary>The employee the loan is out to.</summary>
    public Guid EmployeeId { get; private set; }
    public HomeLoanType Type { get; private set; }

    /// <summary>The amount borrowed.</summary>
    public decimal Principal { get; private set; }

    /// <summary>The yearly rate, in percent, the schedule is built on.</summary>
    public decimal AnnualRate { get; private set; }

    public int Months { get; private set; }

    /// <summary>When the first instalment falls due.</summary>
    public DateTime FirstDueDate { get; private set; }

    public string? Lender { get; private set; }
    public string? Note { get; private set; }

    // Default constructor for EF Core.
    private HomeLoan() { }

    public HomeLoan(
        Guid companyId,
        Guid employeeId,
        HomeLoanType type,
        decimal principal,
        decimal annualRate,
        int months,
        DateTime firstDueDate,
        string? lender,
        string? note)
        : base(companyId)
    {
        Apply(employeeId, type, principal, annualRate, months, firstDueDate, lender, note);
    }

    /// <summary>Restores a loan from a persisted row, keeping its identity.</summary>
    public static HomeLoan Restore(
        Guid id,
        Guid companyId,
        Guid employeeId,
        HomeLoanType type,
        decimal principal,
        decimal annualRate,
        int months,
        DateTime firstDueDate,
        string? lender,
        string? note)
        => new(companyId, employeeId, type, principal, annualRate, months, firstDueDate, lender, note)
        {
            Id = id
        };

    /// <summary>Updates the loan, and the base-class audit stamping does the rest.</summary>
    public void Update(
        HomeLoanType type,
        decimal principal,
        decimal annualRate,
        int months,
        DateTime firstDueDate,
        string? lender,
        string? note)
    {
        Apply(EmployeeId, type, principal, annualRate, months, firstDueDate, lender, note);
        MarkUpdated();
    }

    /// <summary>
    /// The whole schedule: an equal instalment of interest and principal for each
    /// month, the last of them taking what is left, so the column sums to the
    /// loan. At a zero rate the interest is none and the principal is simply split.
    /// </summary>
    public IReadOnlyList<HomeLoanInstalment> Schedule()
    {
        // The yearly percentage becomes a monthly fraction: 6 % gives 0.005 a month.
        var monthlyRate = AnnualRate / 1200m;
        // Standard annuity payment P·r / (1 − (1+r)^−n), computed through double for the power and
        // rounded. Example: 12,000 at 6 % over 12 months gives about 1,032.80 a month. At a zero
        // rate the principal is split evenly: 1,000 over 3 months gives 333.33.
        var payment = monthlyRate == 0m
            ? Money.Round(Principal / Months)
            : Money.Round(Principal * monthlyRate / (1m - (decimal)Math.Pow((double)(1m + monthlyRate), -Months)));

        var balance = Principal;
        var instalments = new List<HomeLoanInstalment>(Months);

        for (var number = 1; number <= Months; number++)
        {
            var interest = Money.Round(balance * monthlyRate);
            // The last instalment takes the whole remaining balance, absorbing rounding so the
            // principal column sums exactly to the loan; earlier ones never take more than what is
            // left.
            var principal = number == Months ? balance : Math.Min(Money.Round(payment - interest), balance);

            // Balance after this instalment; it reaches exactly zero on the last month.
            balance -= principal;
            instalments.Add(new HomeLoanInstalment(
                number,
                FirstDueDate.AddMonths(number - 1),
                principal + interest,
                interest,
                principal,
                balance));
        }

        return instalments;
    }

    /// <summary>The instalment falling due within the given date range, if any.</summary>
    public HomeLoanInstalment? InstalmentIn(DateTime from, DateTime to)
        => Schedule().FirstOrDefault(i => i.Date.Date >= from.Date && i.Date.Date <= to.Date);

    private void Apply(
        Guid employeeId,
        HomeLoanType type,
        decimal principal,
        decimal annualRate,
        int months,
        DateTime firstDueDate,
        string? lender,
        string? note)
    {
        if (employeeId == Guid.Empty)
            throw new DomainException("The employee is required.");

        if (!Enum.IsDefined(type))
            throw new DomainException("The home loan type is invalid.");

        if (principal <= 0)
            throw new DomainException("The amount must be positive.");

        // Rates from 0 to 30 % and terms from 1 to 480 months are accepted; a term of at least one
        // month keeps the division in the schedule defined.
        if (annualRate < 0 || annualRate > 30)
            throw new DomainException("The annual rate must be between 0 and 30 %.");

        if (months < 1 || months > 480)
            throw new DomainException("The number of months must be between 1 and 480.");

        if (lender is not null && lender.Length > MaxLenderLength)
            throw new DomainException($"The lender cannot exceed {MaxLenderLength} characters.");

        if (note is not null && note.Length > MaxNoteLength)
            throw new DomainException($"The note cannot exceed {MaxNoteLength} characters.");

        EmployeeId = employeeId;
        Type = type;
        // The principal is rounded before it is stored, so the schedule always starts from a
        // money-precision balance.
        Principal = Money.Round(principal);
        AnnualRate = annualRate;
        Months = months;
        FirstDueDate = firstDueDate.Date;
        Lender = string.IsNullOrWhiteSpace(lender) ? null : lender.Trim();
        Note = string.IsNullOrWhiteSpace(note) ? null : note.Trim();
    }
}
