using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Application.Commands;

/// <summary>Command to amend the company's general data.</summary>
public sealed record UpdateCompanyCommand(
    Guid Id,
    string Name,
    LegalStatus? LegalStatus,
    string? IceNumber,
    string? RcNumber,
    string? IfNumber,
    string? TpNumber,
    string? CnssNumber,
    decimal? Capital,
    BankAccount BankAccount,
    string? Mobile,
    string? Phone,
    string? Fax,
    string? Email,
    string? LogoPath,
    Address Address,
    CompanyPayrollInfo? Payroll = null);

/// <summary>Amends a company's general data.</summary>
/// <remarks>
/// The general fields — name, addresses, registration and banking details — are replaced
/// as a whole. The payroll information, when given, is changed separately through
/// <c>ChangePayrollInfo</c>.
/// </remarks>
public sealed class UpdateCompanyCommandHandler : IHandler<UpdateCompanyCommand, CompanyDto>
{
    private readonly ICompanyRepository _companies;

    /// <summary>Initializes a new instance of the <see cref="UpdateCompanyCommandHandler"/> class.</summary>
    public UpdateCompanyCommandHandler(ICompanyRepository companies) => _companies = companies;

    /// <inheritdoc />
    public async Task<CompanyDto> HandleAsync(
        UpdateCompanyCommand input,
        CancellationToken cancellationToken = default)
    {
        var loaded = await _companies.GetByIdAsync(input.Id, cancellationToken);
        var company = loaded ?? throw new DomainException("The company does not exist.");

        // All general fields are overwritten, so a null optional value in the command replaces
        // whatever the company held before.
        company.UpdateProfile(
            input.Name,
            input.LegalStatus,
            input.IceNumber,
            input.RcNumber,
            input.IfNumber,
            input.TpNumber,
            input.CnssNumber,
            input.Capital,
            input.BankAccount,
            input.Mobile,
            input.Phone,
            input.Fax,
            input.Email,
            input.LogoPath,
            input.Address);

        // A null Payroll leaves the stored payroll information untouched; only a supplied value is
        // passed on.
        var payroll = input.Payroll;
        if (payroll is not null)
        {
            company.ChangePayrollInfo(payroll);
        }
        // A single save after both changes persists the profile and payroll updates together, and
        // only after neither call has thrown.
        await _companies.SaveAsync(company, cancellationToken);

        return CompanyDto.FromEntity(company);
    }
}
