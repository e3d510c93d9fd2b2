using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Domain.Entities;

/// <summary>
/// The company's chart of accounts: which account each accounting journal books, one record per company.
/// </summary>
public sealed class AccountingSettings : CompanyScopedAggregateRoot
{
    /// <summary>Account values longer than this are rejected.</summary>
    public const int MaxAccountLength = 30;

    private readonly Dictionary<AccountKey, string> _accounts = new();

    /// <summary>The mapped accounts — a journal outside the map books no account.</summary>
    public IReadOnlyDictionary<AccountKey, string> Accounts => _accounts;

    private AccountingSettings()
    {
    }

    public AccountingSettings(Guid companyId)
        : base(companyId)
    {
    }

    /// <summary>
    /// Copies the stored map as is, without the digit and length checks of SetAccounts.
    /// </summary>
    public static AccountingSettings Restore(Guid id, Guid companyId,
        IReadOnlyDictionary<AccountKey, string> accounts)
    {
        var settings = new AccountingSettings(companyId) { Id = id };

        foreach (var (key, account) in accounts)
        {
            settings._accounts[key] = account;
        }

        return settings;
    }

    /// <summary>The account a journal books — <c>null</c> when the company has not mapped it.</summary>
    public string? AccountOf(AccountKey key) => _accounts.GetValueOrDefault(key);

    /// <summary>
    /// Replaces the whole map: an account left empty books no account for its journal.
    /// </summary>
    public void SetAccounts(IReadOnlyDictionary<AccountKey, string> accounts)
    {
        // Built apart and swapped in only after every entry passes, so an invalid entry throws
        // with the old map intact.
        var cleaned = new Dictionary<AccountKey, string>();

        foreach (var (key, account) in accounts)
        {
            if (!Enum.IsDefined(key))
            {
                throw new DomainException("The account of the journal is unknown.");
            }

            if (string.IsNullOrWhiteSpace(account))
            {
                // A blank account drops its journal from the map rather than storing an empty
                // account.
                continue;
            }

            var trimmed = account.Trim();

            if (trimmed.Length > MaxAccountLength)
            {
                throw new DomainException($"An account is limited to {MaxAccountLength} characters.");
            }

            // Digits, hyphens and dots only, with at least one digit: "6171" and "61.71" pass,
            // "---" and "61A" fail.
            if (!trimmed.All(c => char.IsAsciiDigit(c) || c is '-' or '.') || !trimmed.Any(char.IsAsciiDigit))
            {
                throw new DomainException(
                    $"The account \"{trimmed}\" is not an account number: digits only (the accounts of the chart of accounts are numbers).");
            }

            cleaned[key] = trimmed;
        }

        // The map is replaced wholesale: a journal absent from the input loses its account.
        _accounts.Clear();

        foreach (var (key, account) in cleaned)
        {
            _accounts[key] = account;
        }

        MarkUpdated();
    }
}
