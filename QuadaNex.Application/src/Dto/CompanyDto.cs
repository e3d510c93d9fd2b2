/*
 * Turns a Company entity into a flat record of its identity, registration, contact, address and
 * status data, with payroll fields grouped into a nested CompanyPayrollInfo. Payroll defaults to
 * null in the constructor, but FromEntity always fills it.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Application.Dto;

/// <summary>Données d'un employeur (MA Feature 2).</summary>
public sealed record CompanyDto(
    Guid Id,
    string Name,
    string Code,
    LegalStatus? LegalStatus,
    string? IceNumber,
    string? RcNumber,
    string? IfNumber,
    string? TpNumber,
    string? CnssNumber,
    decimal? Capital,
    BankAccount? BankAccount,
    string? Mobile,
    string? Phone,
    string? Fax,
    string? Email,
    string? LogoPath,
    bool IsActive,
    Address? Address,
    CompanyPayrollInfo? Payroll = null)
{
    /// <summary>
    /// Arguments are matched by position, and many neighbouring parameters are nullable strings, so
    /// reordering or inserting one still compiles while silently shifting values into the wrong
    /// fields.
    /// </summary>
    public static CompanyDto FromEntity(Company company) => new(
        company.Id, company.Name, company.Code, company.LegalStatus,
        company.IceNumber, company.RcNumber, company.IfNumber, company.TpNumber, company.CnssNumber,
        company.Capital, company.BankAccount, company.Mobile, company.Phone, company.Fax, company.Email,
        company.LogoPath, company.IsActive, company.Address,
        new CompanyPayrollInfo(
            company.BankAccounts,
            company.Activity,
            company.RcCity,
            company.SignatoryName,
            company.SignatoryTitle,
            company.OtherIdentifiers));
}
