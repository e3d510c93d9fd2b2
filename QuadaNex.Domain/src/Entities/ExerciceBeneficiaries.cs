/*
 * Holds one fiscal year's register of employee savings plans and stock option grants. The
 * constructor and Replace both go through Apply. Apply checks every entry and builds cleaned
 * copies, with text trimmed, dates cut to midnight and amounts passed through Money.Round. It sets
 * both lists only after every entry has passed, so an entry that throws leaves the current
 * register as it was. Restore builds the object through the constructor, so stored rows are
 * checked and cleaned again, and then sets the Id.
 */
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.Payroll;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Domain.Entities;

/// <summary>
/// The register a fiscal year reports — the employees' savings plans and the
/// options they hold on the company's shares.
/// </summary>
public sealed class ExerciceBeneficiaries : CompanyScopedAggregateRoot
{
    /// <summary>The year the figures were keyed under.</summary>
    public Guid ExerciceId { get; private set; }
    /// <summary>
    /// Both lists are replaced whole by Apply and are never changed entry by entry.
    /// </summary>
    public IReadOnlyList<SavingsPlan> Plans { get; private set; } = [];
    public IReadOnlyList<StockOptionGrant> StockOptions { get; private set; } = [];

    private ExerciceBeneficiaries() { }

    public ExerciceBeneficiaries(
        Guid companyId,
        Guid exerciceId,
        IReadOnlyList<SavingsPlan> plans,
        IReadOnlyList<StockOptionGrant> stockOptions) : base(companyId)
    {
        // The year is checked before Apply, so a register without a year is rejected even when
        // both lists are empty.
        if (exerciceId == Guid.Empty)
            throw new DomainException("The exercice is required.");

        ExerciceId = exerciceId;
        Apply(plans, stockOptions);
    }

    public static ExerciceBeneficiaries Restore(
        Guid id,
        Guid companyId,
        Guid exerciceId,
        IReadOnlyList<SavingsPlan> plans,
        IReadOnlyList<StockOptionGrant> stockOptions)
        => new(companyId, exerciceId, plans, stockOptions) { Id = id };

    /// <summary>Replaces the whole register.</summary>
    public void Replace(IReadOnlyList<SavingsPlan> plans, IReadOnlyList<StockOptionGrant> stockOptions)
    {
        Apply(plans, stockOptions);
        // MarkUpdated is reached only when Apply has not thrown.
        MarkUpdated();
    }

    private void Apply(
        IReadOnlyList<SavingsPlan> plans,
        IReadOnlyList<StockOptionGrant> stockOptions)
    {
        var cleanedPlans = new List<SavingsPlan>();

        foreach (var plan in plans)
        {
            if (plan.EmployeeId == Guid.Empty)
                throw new DomainException("A savings plan needs an employee.");

            // A null plan number becomes empty, so it fails the required check below. The
            // 50-character limit counts the trimmed text.
            var planNumber = plan.PlanNumber?.Trim() ?? string.Empty;

            if (planNumber.Length == 0)
                throw new DomainException("A savings plan needs a plan number.");

            if (planNumber.Length > 50)
                throw new DomainException($"The plan number is limited to {50} characters.");

            // Only the lower bound is checked, so any duration of one year or more is accepted.
            if (plan.DurationYears < 1)
                throw new DomainException("The duration of a savings plan is at least one year.");

            // Zero amounts pass, and only negative ones are rejected.
            if (plan.Contribution < 0 || plan.AnnualSalaryIncome < 0)
                throw new DomainException("The amounts of a savings plan cannot be negative.");

            // The copy carries the cleaned values, and the item that was passed in is added only
            // through this copy.
            cleanedPlans.Add(plan with
            {
                PlanNumber = planNumber,
                OpeningDate = plan.OpeningDate.Date,
                Contribution = Money.Round(plan.Contribution),
                AnnualSalaryIncome = Money.Round(plan.AnnualSalaryIncome)
            });
        }

        var cleanedStockOptions = new List<StockOptionGrant>();

        foreach (var option in stockOptions)
        {
            if (option.EmployeeId == Guid.Empty)
                throw new DomainException("A stock option needs an employee.");

            // This works like the plan number, but the limit here is 100 characters.
            var organization = option.Organization?.Trim() ?? string.Empty;

            if (organization.Length == 0)
                throw new DomainException("A stock option needs the organization that granted it.");

            if (organization.Length > 100)
                throw new DomainException($"The organization is limited to {100} characters.");

            if (option.AcquiredShares < 0 || option.DistributedShares < 0 || option.SoldShares < 0)
                throw new DomainException("The numbers of shares cannot be negative.");

            if (option.BuyingPrice < 0 || option.GrantedShareValue < 0 || option.ExercisedShareValue < 0
                || option.Contribution < 0 || option.SalarySupplement < 0)
                throw new DomainException("The amounts of a stock option cannot be negative.");

            // The exercise date is checked only when it is set. Both sides are cut to Date, so an
            // exercise later on the grant day itself passes.
            if (option.ExerciseDate is { } exercised && exercised.Date < option.GrantDate.Date)
                throw new DomainException("The option cannot be exercised before it is granted.");

            if (option.TransferDate is { } transferred && transferred.Date < option.GrantDate.Date)
                throw new DomainException("The shares cannot be transferred before the grant.");

            // The optional dates stay null when they are null, because of ?.Date.
            cleanedStockOptions.Add(option with
            {
                Organization = organization,
                GrantDate = option.GrantDate.Date,
                ExerciseDate = option.ExerciseDate?.Date,
                TransferDate = option.TransferDate?.Date,
                BuyingPrice = Money.Round(option.BuyingPrice),
                GrantedShareValue = Money.Round(option.GrantedShareValue),
                ExercisedShareValue = Money.Round(option.ExercisedShareValue),
                Contribution = Money.Round(option.Contribution),
                SalarySupplement = Money.Round(option.SalarySupplement)
            });
        }

        // Both lists are swapped in together, so a register never mixes old plans with new
        // options.
        Plans = cleanedPlans;
        StockOptions = cleanedStockOptions;
    }
}
