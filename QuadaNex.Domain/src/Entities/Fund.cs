using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Domain.Entities;

/// <summary>
/// One of the organisations salaries are withheld for — a mutuelle, a pension
/// scheme — each with a share the employee pays and one the company adds.
/// </summary>
public sealed class Fund : CompanyScopedAggregateRoot
{
    public const int MaxCodeLength = 30;

    /// <summary>The short code of the body, stored upper-case.</summary>
    public string Code { get; private set; }
    public string Label { get; private set; }

    /// <summary>The share the employee pays, as a percentage and as a fixed amount.</summary>
    public decimal EmployeeRate { get; private set; }
    public decimal EmployeeAmount { get; private set; }

    /// <summary>The share the company adds, the same way.</summary>
    public decimal EmployerRate { get; private set; }
    public decimal EmployerAmount { get; private set; }

    /// <summary>Whether the employee's share is deducted from taxable income.</summary>
    public bool DeductibleFromTax { get; private set; }

    /// <summary>The percentage cap on the deduction; zero when the share is not deductible.</summary>
    public decimal DeductibleCapPercent { get; private set; }

    /// <summary>Whether the employee's share is subtracted from the amount the employee receives.</summary>
    public bool DeductedFromNet { get; private set; }

    /// <summary>Whether this is the body retirement contributions are paid to.</summary>
    public bool IsRetirement { get; private set; }

    /// <summary>The accounts each share of the contribution is posted to.</summary>
    public string EmployeeAccount { get; private set; }
    public string EmployerAccount { get; private set; }
    public string ExpenseAccount { get; private set; }

    /// <summary>Whether this body is withheld.</summary>
    public bool IsActive { get; private set; }

    // Default constructor for EF Core.
    private Fund() { }

    public Fund(
        Guid companyId,
        string code,
        string label,
        decimal employeeRate,
        decimal employeeAmount,
        decimal employerRate,
        decimal employerAmount,
        bool deductibleFromTax,
        decimal deductibleCapPercent,
        bool deductedFromNet,
        bool isRetirement,
        string employeeAccount,
        string employerAccount,
        string expenseAccount,
        bool isActive)
        : base(companyId)
    {
        // Construction and update share one validation, so a restored or edited body keeps the
        // same rules as a new one.
        Apply(code, label, employeeRate, employeeAmount, employerRate, employerAmount, deductibleFromTax,
            deductibleCapPercent, deductedFromNet, isRetirement, employeeAccount, employerAccount, expenseAccount, isActive);
    }

    /// <summary>Restores a body from a persisted row, keeping its identity.</summary>
    public static Fund Restore(
        Guid id,
        Guid companyId,
        string code,
        string label,
        decimal employeeRate,
        decimal employeeAmount,
        decimal employerRate,
        decimal employerAmount,
        bool deductibleFromTax,
        decimal deductibleCapPercent,
        bool deductedFromNet,
        bool isRetirement,
        string employeeAccount,
        string employerAccount,
        string expenseAccount,
        bool isActive)
        => new(companyId, code, label, employeeRate, employeeAmount, employerRate, employerAmount,
            deductibleFromTax, deductibleCapPercent, deductedFromNet, isRetirement,
            employeeAccount, employerAccount, expenseAccount, isActive) { Id = id };

    /// <summary>Updates the body, and the base-class audit stamping does the rest.</summary>
    public void Update(
        string code,
        string label,
        decimal employeeRate,
        decimal employeeAmount,
        decimal employerRate,
        decimal employerAmount,
        bool deductibleFromTax,
        decimal deductibleCapPercent,
        bool deductedFromNet,
        bool isRetirement,
        string employeeAccount,
        string employerAccount,
        string expenseAccount,
        bool isActive)
    {
        Apply(code, label, employeeRate, employeeAmount, employerRate, employerAmount, deductibleFromTax,
            deductibleCapPercent, deductedFromNet, isRetirement, employeeAccount, employerAccount, expenseAccount, isActive);
        MarkUpdated();
    }

    /// <summary>
    /// Hands the evaluator what it needs — the employee's manually keyed shares,
    /// and everything else as it stands here.
    /// </summary>
    public FundInput ToInput(decimal manualEmployee, decimal manualEmployer)
        => new(Id, Code, Label, EmployeeRate, EmployeeAmount, EmployerRate, EmployerAmount, manualEmployee, manualEmployer,
            DeductibleFromTax, DeductibleCapPercent, DeductedFromNet);

    private void Apply(
        string code,
        string label,
        decimal employeeRate,
        decimal employeeAmount,
        decimal employerRate,
        decimal employerAmount,
        bool deductibleFromTax,
        decimal deductibleCapPercent,
        bool deductedFromNet,
        bool isRetirement,
        string employeeAccount,
        string employerAccount,
        string expenseAccount,
        bool isActive)
    {
        // The length limit applies to the trimmed code, so surrounding spaces do not count against
        // the 30 characters.
        if (string.IsNullOrWhiteSpace(code) || code.Trim().Length > MaxCodeLength)
            throw new DomainException($"The fund code is required ({MaxCodeLength} characters maximum).");

        if (string.IsNullOrWhiteSpace(label))
            throw new DomainException("The fund label is required.");

        // Rates are percentages from 0 to 100 inclusive, so 12.5 means 12.5 %, not 0.125.
        if (employeeRate < 0 || employeeRate > 100 || employerRate < 0 || employerRate > 100)
            throw new DomainException("A rate must be between 0 and 100 %.");

        if (employeeAmount < 0 || employerAmount < 0)
            throw new DomainException("Amounts cannot be negative.");

        if (deductibleCapPercent < 0 || deductibleCapPercent > 100)
            throw new DomainException("The deduction cap must be between 0 and 100 %.");

        // Codes are stored trimmed and upper-case, so " mut " and "MUT" end up as the same code.
        Code = code.Trim().ToUpperInvariant();
        Label = label.Trim();
        EmployeeRate = employeeRate;
        EmployeeAmount = employeeAmount;
        EmployerRate = employerRate;
        EmployerAmount = employerAmount;
        DeductibleFromTax = deductibleFromTax;
        // The cap is forced to zero when the share is not deductible, whatever was passed, keeping
        // the two fields consistent.
        DeductibleCapPercent = deductibleFromTax ? deductibleCapPercent : 0;
        DeductedFromNet = deductedFromNet;
        IsRetirement = isRetirement;
        // Blank account numbers are stored as null rather than as empty or whitespace strings.
        EmployeeAccount = Clean(employeeAccount);
        EmployerAccount = Clean(employerAccount);
        ExpenseAccount = Clean(expenseAccount);
        IsActive = isActive;
    }

    private static string Clean(string value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
