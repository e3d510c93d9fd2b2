namespace QuadaNex.Domain.Payroll;

/// <summary>The year to date of one employee at a date: everything his salary sheets of the year declare, summed.</summary>
public sealed record YearToDate(decimal NetTaxable, decimal IncomeTax, decimal ProfessionalExpenses, decimal TaxableGross, decimal PaidDays, int Payslips, decimal ExpenseBase = 0)
{
    /// <summary>The employee declared nothing yet this year (a new hire).</summary>
    public static YearToDate None { get; } = new(0, 0, 0, 0, 0, 0);
}
