using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Domain.Entities;

/// <summary>
/// A pay slip: the period worked by an employee, the amounts the accountant
/// typed in, and the <see cref="Payroll.PayrollResult"/> they produce.
/// </summary>
public sealed class Payslip : CompanyScopedAggregateRoot
{
    public string Number { get; private set; } = null!;

    public Guid EmployeeId { get; private set; }
    public Guid PeriodId { get; private set; }

    /// <summary>The profile the payslip was last computed with.</summary>
    public Guid? ProfileId { get; private set; }

    /// <summary>0 = full month, 1 = first fortnight, 2 = second fortnight.</summary>
    public int Fortnight { get; private set; }

    public PayslipStatus Status { get; private set; }

    public Payroll.PayrollResult? Result { get; private set; }

    /// <summary>The legal profile the payslip was computed on — null for a legacy one.</summary>
    public Guid? LegalParametersId { get; private set; }
    public ParameterStatus? LegalParametersStatus { get; private set; }

    /// <summary>
    /// Loan deduction actually taken on this payslip.
    /// </summary>
    public decimal LoanDeduction { get; private set; }

    public DateTime? ValidatedAt { get; private set; }
    public string? ValidatedBy { get; private set; }

    public string? Etag { get; private set; }

    // A legacy payslip was imported from the old application.
    public bool IsLegacy { get; private set; }

    /// <summary>True while the accountant can still change an entry.</summary>
    public bool IsEditable => Status is PayslipStatus.Draft or PayslipStatus.Calculated;

    // The inputs are owned by the pay slip and replaced as a whole.
    public PayslipInputs Inputs { get; private set; } = PayslipInputs.Empty;

    // EF Core
    private Payslip() { }

    public Payslip(
        Guid companyId,
        string number,
        Guid employeeId,
        Guid periodId,
        int fortnight,
        PayslipInputs? inputs = null) : base(companyId)
    {
        if (string.IsNullOrWhiteSpace(number))
        {
            throw new DomainException("The payslip number is required.");
        }

        if (employeeId == Guid.Empty || periodId == Guid.Empty)
        {
            throw new DomainException("The employee and the period are required.");
        }

        if (fortnight is < 0 or > 2)
        {
            throw new DomainException("The fortnight must be 0 (monthly), 1 or 2.");
        }

        Number = number.Trim();
        EmployeeId = employeeId;
        PeriodId = periodId;
        Fortnight = fortnight;
        Status = PayslipStatus.Draft;
        Inputs = inputs ?? PayslipInputs.Empty;
        // The inputs are checked before the payslip is returned, so no payslip exists with invalid
        // entries.
        Inputs.EnsureValid();
    }

    /// <summary>
    /// Rebuilds a pay slip from persistence, state for state.
    /// </summary>
    public static Payslip Restore(
        Guid id,
        Guid companyId,
        string number,
        Guid employeeId,
        Guid periodId,
        Guid? profileId,
        int fortnight,
        PayslipStatus status,
        PayslipInputs inputs,
        Payroll.PayrollResult? result,
        Guid? legalParametersId,
        ParameterStatus? legalParametersStatus,
        DateTime? validatedAt,
        string? validatedBy,
        decimal loanDeduction,
        string? etag,
        DateTime createdAt,
        DateTime updatedAt,
        string? createdBy,
        string? updatedBy,
        bool isLegacy = false) =>
        new(id, createdAt, updatedAt, createdBy, updatedBy, companyId)
        {
            Number = number,
            EmployeeId = employeeId,
            PeriodId = periodId,
            ProfileId = profileId,
            Fortnight = fortnight,
            Status = status,
            Inputs = inputs,
            Result = result,
            LegalParametersId = legalParametersId,
            LegalParametersStatus = legalParametersStatus,
            ValidatedAt = validatedAt,
            ValidatedBy = validatedBy,
            LoanDeduction = loanDeduction,
            Etag = etag,
            IsLegacy = isLegacy,
        };

    private Payslip(
        Guid id,
        DateTime createdAt,
        DateTime updatedAt,
        string? createdBy,
        string? updatedBy,
        Guid companyId) : base(id, companyId, createdAt, updatedAt, createdBy, updatedBy)
    {
    }

    /// <summary>
    /// Builds a pay slip from a line carried over from the old application,
    /// validated — or paid — straight away.
    /// </summary>
    public static Payslip FromLegacy(
        Guid companyId,
        string number,
        Guid employeeId,
        Guid periodId,
        int fortnight,
        Payroll.PayrollResult result,
        bool paid,
        string? userId = null)
    {
        ArgumentNullException.ThrowIfNull(result);

        // The public constructor first runs its checks and sets Draft. The initializer then sets
        // the final status directly, bypassing Apply, which is why a legacy payslip is never
        // refused for a negative net pay.
        return new(companyId, number, employeeId, periodId, fortnight)
        {
            Result = result,
            IsLegacy = true,
            Status = paid ? PayslipStatus.Paid : PayslipStatus.Validated,
            ValidatedAt = DateTime.UtcNow,
            ValidatedBy = userId,
        };
    }

    public void ChangeInputs(PayslipInputs inputs)
    {
        EnsureEditable();
        ArgumentNullException.ThrowIfNull(inputs);
        inputs.EnsureValid();

        Inputs = inputs;
        // New entries make the previous result stale, so the status drops back to Draft until
        // ApplyResult runs again.
        Status = PayslipStatus.Draft;
        MarkUpdated();
    }

    public void SetLoanDeduction(decimal amount)
    {
        EnsureEditable();
        // The amount is not checked or rounded, and MarkUpdated is not called, unlike the other
        // changes.
        LoanDeduction = amount;
    }

    public void ApplyResult(
        Payroll.PayrollResult result,
        Guid profileId,
        Guid legalParametersId,
        ParameterStatus legalStatus)
    {
        EnsureEditable();
        ArgumentNullException.ThrowIfNull(result);

        Result = result;
        // A recalculated payslip stops counting as legacy.
        IsLegacy = false;
        ProfileId = profileId;
        LegalParametersId = legalParametersId;
        // The status of the profile is stored with the payslip at calculation time, so a profile
        // later revised back to Draft does not change what is recorded here.
        LegalParametersStatus = legalStatus;
        Status = PayslipStatus.Calculated;
        MarkUpdated();
    }

    public void Apply(PayslipAction action, string? userId = null)
    {
        switch (action)
        {
            case PayslipAction.Validate:
                if (Status != PayslipStatus.Calculated)
                {
                    throw new DomainException("Only a calculated payslip can be validated.");
                }

                if (Result is null)
                {
                    throw new DomainException("The payslip has no result to validate.");
                }

                // A net pay below zero cannot be committed to: the bulletin would
                // pay the employee nothing, yet keep his retenues owed — deductions
                // taken out of a salary he never received. The caller corrects the
                // advance, the absences or the deductions, then recalculates.
                if (Result.NetSalary < 0)
                {
                    throw new DomainException(
                        "The net pay is negative: the deductions exceed the salary. Correct the advance, the absences or the deductions before validating.");
                }

                Status = PayslipStatus.Validated;
                ValidatedAt = DateTime.UtcNow;
                ValidatedBy = userId;
                break;

            case PayslipAction.BackToCalculated:
                // Correcting a validated payslip goes back to Calculated, not
                // Draft: the result is the last one computed (Calculate may not
                // have been called since), and the entries stay in force.
                if (Status != PayslipStatus.Validated)
                {
                    throw new DomainException("Only a validated payslip can go back to calculated.");
                }

                Status = PayslipStatus.Calculated;
                ValidatedAt = null;
                ValidatedBy = null;
                break;

            case PayslipAction.MarkPaid:
                if (Status != PayslipStatus.Validated)
                {
                    throw new DomainException("Only a validated payslip can be marked as paid.");
                }

                Status = PayslipStatus.Paid;
                break;

            case PayslipAction.UndoPaid:
                if (Status != PayslipStatus.Paid)
                {
                    throw new DomainException("The payslip is not paid.");
                }

                // Undoing a payment leaves the validation date and author in place.
                Status = PayslipStatus.Validated;
                break;

            default:
                throw new DomainException("The action is invalid.");
        }

        // Every action that succeeds records the user who performed it; a refused action throws
        // before this line and changes nothing.
        MarkUpdated(userId);
    }

    public void EnsureEditable()
    {
        if (!IsEditable)
        {
            throw new DomainException("A validated payslip cannot be changed: bring it back to calculated first.");
        }
    }
}
