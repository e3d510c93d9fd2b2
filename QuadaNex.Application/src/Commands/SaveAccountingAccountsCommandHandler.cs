/*
 * Loads the current company's accounting settings and replaces their account mapping with the
 * command's accounts, then saves them in one call. If no settings exist yet, new ones are created
 * for the current company. It returns one entry per account key.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Commands;

/// <summary>Saves the whole accounting-account mapping of the current company in a single upsert.</summary>
public sealed class SaveAccountingAccountsCommandHandler(
    IAccountingSettingsRepository settings,
    ICompanyScopeProvider companyScope) : IHandler<SaveAccountingAccountsCommand, IReadOnlyList<AccountingAccountDto>>
{
    public async Task<IReadOnlyList<AccountingAccountDto>> HandleAsync(SaveAccountingAccountsCommand command, CancellationToken cancellationToken = default)
    {
        // A null result from GetAsync means the company has no settings yet, so the first save
        // creates them.
        var current = await settings.GetAsync(cancellationToken) ?? new Domain.Entities.AccountingSettings(companyScope.CurrentCompanyId);
        current.SetAccounts(command.Accounts);
        await settings.SaveAsync(current, cancellationToken);

        var result = new List<AccountingAccountDto>();
        // Every AccountKey value is listed, including keys the command did not send, each with the
        // account that current.AccountOf returns for it.
        result.AddRange(Enum.GetValues<AccountKey>().Select(key => new AccountingAccountDto(key, current.AccountOf(key))));
        return result.AsReadOnly();
    }
}
