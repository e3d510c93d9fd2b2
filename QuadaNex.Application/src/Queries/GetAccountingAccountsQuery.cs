/*
 * Returns one entry per AccountKey value, pairing each key with the account configured for it.
 * When no accounting settings exist, every entry has a null account.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Queries;

/// <summary>
/// The query carries no parameters, because the list always covers the whole key set.
/// </summary>
public sealed record GetAccountingAccountsQuery;

/// <summary>Comptes comptables : chaque clé de compte avec le compte paramétré, s'il existe.</summary>
public sealed class GetAccountingAccountsQueryHandler : IHandler<GetAccountingAccountsQuery, IReadOnlyList<AccountingAccountDto>>
{
    private readonly IAccountingSettingsRepository settings;
    public GetAccountingAccountsQueryHandler(IAccountingSettingsRepository settings) => this.settings = settings;

    public async Task<IReadOnlyList<AccountingAccountDto>> HandleAsync(GetAccountingAccountsQuery query, CancellationToken cancellationToken = default)
    {
        var current = await settings.GetAsync(cancellationToken);
        var result = new List<AccountingAccountDto>();
        // Enum.GetValues yields keys in ascending underlying-value order, so the list order
        // follows the enum declaration values.
        result.AddRange(Enum.GetValues<AccountKey>().Select(key => new AccountingAccountDto(key, current?.AccountOf(key))));
        return result;
    }
}
