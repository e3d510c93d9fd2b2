using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Accounting;

/// <summary>
/// Opt-in standard-PCM mapping for the first-time setup — the one the template
/// matrix is built for. An accountant can still pick anything else per line.
/// </summary>
public static class AccountingDefaults
{
    /// <summary>
    /// Bonuses post to BonusAccount; every other earning kind falls to IndemnityAccount.
    /// </summary>
    public const string BonusAccount = "61712";
    public const string IndemnityAccount = "61713";

    public static string AccountOf(EarningKind kind) =>
        kind == EarningKind.Bonus ? BonusAccount : IndemnityAccount;

    /// <summary>
    /// Several keys share one account on purpose of the standard chart: base pay, allowances and
    /// overtime post together, as do employer allowances and contributions, and retirement with
    /// employer contribution payables. Keys absent from this map get no default.
    /// </summary>
    public static IReadOnlyDictionary<AccountKey, string> Accounts { get; } = new Dictionary<AccountKey, string>
    {
        [AccountKey.BaseSalary] = "61711",
        [AccountKey.EarningBonus] = BonusAccount,
        [AccountKey.EarningAllowance] = "61711",
        [AccountKey.EarningIndemnity] = IndemnityAccount,
        [AccountKey.EarningOvertime] = "61711",
        [AccountKey.EarningCompensation] = IndemnityAccount,
        [AccountKey.Benefit] = IndemnityAccount,
        [AccountKey.EmployerAllowance] = "61741",
        [AccountKey.EmployerContribution] = "61741",
        [AccountKey.CnssPayable] = "4432",
        [AccountKey.AmoPayable] = "3431",
        [AccountKey.RetirementPayable] = "4441",
        [AccountKey.EmployerContributionPayable] = "4441",
        [AccountKey.IrPayable] = "44525",
        [AccountKey.NetPayable] = "44526",
    };
}
