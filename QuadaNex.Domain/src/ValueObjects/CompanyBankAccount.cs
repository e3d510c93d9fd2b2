namespace QuadaNex.Domain.ValueObjects;

/// <summary>
/// A bank account owned by the holding company — a payment source for its payslips and
/// declarations. Distinct from <see cref="BankAccount"/>, which is an employee's: the company
/// must not hold a <see cref="Profile"/>-shaped record that the UI hides behind senseless
/// civil-identity fields. <paramref name="IsPayrollAccount"/> marks the account payslips are paid from.
/// </summary>
public sealed record CompanyBankAccount(
    string Label,
    string BankName,
    string Agency,
    string AccountNumber,
    string Iban,
    string Swift,
    bool IsPayrollAccount)
{
    /// <summary>
    /// Converts to the plain <see cref="BankAccount"/> the rest of the system consumes — nothing
    /// downstream depends on whether a company or an employee owns it.
    /// </summary>
    public BankAccount ToBankAccount() => new(BankName, Agency, AccountNumber, Iban, Swift, Label);
}
