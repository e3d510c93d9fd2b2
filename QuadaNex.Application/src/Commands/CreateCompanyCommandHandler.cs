/*
 * Creates a company and its default setup: the company record first, then a default profile,
 * default earnings and accounting settings, each keyed by the company's id. The company is saved
 * before the other records so that they refer to an id that has already been persisted. The
 * returned DTO is built from the same company instance that was saved.
 */
using QuadaNex.Application.Accounting;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Handles <see cref="CreateCompanyCommand"/>: creates a company with its
/// profile, seeds the default earnings and its own accounting settings.
/// </summary>
public sealed class CreateCompanyCommandHandler(
    ICompanyRepository companies,
    IProfileRepository profiles,
    IEarningRepository earnings,
    IAccountingSettingsRepository accounting,
    ICompanyScopeProvider companyScope)
    : IHandler<CreateCompanyCommand, CompanyDto>
{
    internal const string CodePrefix = "SOC";

    private readonly ICompanyRepository _companies = companies;
    private readonly IProfileRepository _profiles = profiles;
    private readonly IEarningRepository _earnings = earnings;
    private readonly IAccountingSettingsRepository _accounting = accounting;
    private readonly ICompanyScopeProvider _companyScope = companyScope;

    /// <inheritdoc />
    public async Task<CompanyDto> HandleAsync(CreateCompanyCommand input, CancellationToken cancellationToken = default)
    {
        var existing = await _companies.GetByIdAsync(_companyScope.CurrentCompanyId, cancellationToken);
        // The scope's company id is used only when no company is stored under it yet; otherwise
        // the new company gets a fresh Guid. So the first company takes the scope id and each
        // later one gets its own id.
        var id = existing is null ? _companyScope.CurrentCompanyId : Guid.NewGuid();
        // The code comes from the repository's next value for the "SOC" prefix.
        var code = await _companies.NextCodeAsync(CodePrefix, cancellationToken);

        var company = new Company(input.Name, code, input.LegalStatus, input.CnssNumber, "System", id);
        // The profile is filled from the command right after construction, so the company is saved
        // already carrying these values.
        company.UpdateProfile(input.Name, input.LegalStatus, input.IceNumber, input.RcNumber, input.IfNumber,
            input.TpNumber, input.CnssNumber, input.Capital, input.BankAccount, input.Mobile, input.Phone,
            input.Fax, input.Email, input.LogoPath, input.Address);

        await _companies.SaveAsync(company, cancellationToken);
        await _profiles.SaveAsync(Profile.CreateDefault(company.Id), cancellationToken);
        // The earnings defaults are seeded against company.Id, which is the id chosen above, not
        // necessarily the scope id.
        await EarningSupport.AddDefaultsAsync(_earnings, company.Id, true, cancellationToken);

        var settings = new AccountingSettings(company.Id);
        // ToDictionary gives the settings their own dictionary, built from the shared default
        // accounts.
        settings.SetAccounts(AccountingDefaults.Accounts.ToDictionary(a => a.Key, a => a.Value));
        await _accounting.SaveAsync(settings, cancellationToken);

        return CompanyDto.FromEntity(company);
    }
}
