using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Records the general ledger accounts of the file.
/// </summary>
public sealed record SaveAccountingAccountsCommand(IReadOnlyDictionary<AccountKey, string> Accounts);
