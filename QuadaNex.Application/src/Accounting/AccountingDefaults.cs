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
    /// Several keys share one account on purpose of the standard chart: base pay, leave payout and
    /// overtime post together, as do the CNSS and AMO employer charges. Keys absent from this map
    /// get no default (retirement and other funds carry their own accounts).
    /// </summary>
    public static IReadOnlyDictionary<AccountKey, string> Accounts { get; } = new Dictionary<AccountKey, string>
    {
        [AccountKey.GrossSalary] = "61711",
        [AccountKey.Seniority] = BonusAccount,
        [AccountKey.LeavePayout] = "61711",
        [AccountKey.Notice] = IndemnityAccount,
        [AccountKey.Overtime] = "61711",
        [AccountKey.Severance] = IndemnityAccount,
        [AccountKey.BenefitCounterpart] = IndemnityAccount,
        [AccountKey.CnssEmployerCharge] = "61741",
        [AccountKey.AmoEmployerCharge] = "61741",
        [AccountKey.CnssPayable] = "4432",
        [AccountKey.AmoPayable] = "3431",
        [AccountKey.IncomeTax] = "44525",
        [AccountKey.NetPay] = "44526",
    };
}
