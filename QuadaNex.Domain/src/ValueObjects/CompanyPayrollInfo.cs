namespace QuadaNex.Domain.ValueObjects;

/// <summary>
/// The payroll side of the holding company's identity — what a payslip or declaration names as the
/// employer and where its payments come from. Deliberately distinct from <see cref="CommercialInfo"/>
/// (which identifies the company on commerce documents): payroll adds the bank accounts and external
/// identifiers the government declarations need, and a legal signatory. Name and CNSS identifiants
/// stay on <see cref="CommercialInfo"/> — never copied here, one source of truth.
/// </summary>
/// <param name="BankAccounts">
/// The company's bank accounts (value objects, like an employee's). One of them typically carries
/// <see cref="CompanyBankAccount.IsPayrollAccount"/> — the account payslips are paid from.
/// </param>
/// <param name="Activity">Business activity (activité) shown on the payroll identity panel.</param>
/// <param name="RcCity">Trade-register (RC) city.</param>
/// <param name="SignatoryName">Legal signatory of the declarations.</param>
/// <param name="SignatoryTitle">Signatory's function/title, as it appears on the declaration.</param>
/// <param name="OtherIdentifiers">
/// Extra official identifiers (e.g. MICRO / ICE / patente) as keyed values. The CNSS employer number
/// lives on <see cref="CommercialInfo.CnssNumber"/>, not here.
/// </param>
public sealed record CompanyPayrollInfo(
    IReadOnlyList<CompanyBankAccount> BankAccounts,
    string? Activity,
    string? RcCity,
    string? SignatoryName,
    string? SignatoryTitle,
    IReadOnlyList<OtherIdentifier>? OtherIdentifiers);
