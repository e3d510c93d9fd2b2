/*
 * LegalDefaults builds the dated LegalContent rule sets from shared private building blocks.
 * Scale2025 is the full base set. Scale2026 and Scale2023To2024 are copies of it made with `with`,
 * replacing only the family deduction, the SMIG rule and, for 2023 to 2024, the income tax scale.
 * All three sets keep the same Social, Expenses, Seniority, Severance, Contracts and Leave
 * objects. Static initializers run in textual order, so these fields must stay above Scale2025,
 * and Scale2025 above the scales derived from it; otherwise they would read null.
 */
using System.Collections.Generic;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Domain.Payroll;

/// <summary>
/// Bundled rules per SMIG valid-from date. Every rate lives here, not in code, so a new
/// Décret de fixation is one new entry.
/// </summary>
public static class LegalDefaults
{
    /// <summary>
    /// One SocialRates instance serves every scale, because `with` keeps this reference unchanged,
    /// so a new rate set for one date needs its own instance in that scale's `with` block.
    /// </summary>
    private static readonly SocialRates Social = new(
        MonthlyCeiling: 6000,
        ShortTermEmployee: 0.33m,
        LongTermEmployee: 3.96m,
        JobLossEmployee: 0.19m,
        ShortTermEmployer: 0.67m,
        LongTermEmployer: 7.93m,
        JobLossEmployer: 0.38m,
        FamilyAllowances: 6.40m,
        Training: 1.60m,
        AmoEmployee: 2.26m,
        AmoEmployer: 2.26m,
        AmoSolidarity: 1.85m);

    /// <summary>
    /// Both rows share the "DEFAULT" key and the 35000 figure; the second row's null second value
    /// marks it as the open-ended row, listed last.
    /// </summary>
    private static readonly IReadOnlyList<ProfessionalExpenseRule> Expenses =
    [
        new("DEFAULT", 78000m, 35m, 35000m),
        new("DEFAULT", null, 25m, 35000m),
    ];

    /// <summary>
    /// Brackets are listed in ascending order of their first value, from 2 up to 25.
    /// </summary>
    private static readonly IReadOnlyList<SeniorityBracket> Seniority =
    [
        new(2, 5m), new(5, 10m), new(12, 15m), new(20, 20m), new(25, 25m),
    ];

    /// <summary>
    /// The last band's null bound leaves it open-ended. The 36-month cap on damages is reached
    /// after 24 years at 1.5 months per year (36 / 1.5 = 24).
    /// </summary>
    private static readonly SeveranceRule Severance = new(
        [new(5, 96m), new(10, 144m), new(15, 192m), new(null, 240m)],
        DamagesMonthsPerYear: 1.5m,
        DamagesCapMonths: 36,
        MinimumYears: 0.5m);

    /// <summary>
    /// RuleOf returns the first entry whose Type matches, so a duplicate type would be hidden
    /// behind the first one, and a type missing from this list throws a DomainException. Only the
    /// FlatRate entries carry a non-zero value (30).
    /// </summary>
    private static readonly IReadOnlyList<ContractRule> Contracts =
    [
        new(ContractType.Permanent, true, true, true, true, IncomeTaxMode.Progressive, 0, true),
        new(ContractType.Intern, false, false, false, false, IncomeTaxMode.Exempt, 0, true),
        new(ContractType.Occasional, false, false, false, false, IncomeTaxMode.FlatRate, 30m, false),
        new(ContractType.Exempt, false, false, false, false, IncomeTaxMode.Exempt, 0, true),
        new(ContractType.AnapecI, false, false, false, false, IncomeTaxMode.Exempt, 0, true),
        new(ContractType.AnapecII, false, false, false, false, IncomeTaxMode.Exempt, 0, true),
        new(ContractType.AnapecIII, false, false, false, false, IncomeTaxMode.Progressive, 0, true),
        new(ContractType.Tahfiz, true, false, true, false, IncomeTaxMode.Exempt, 0, true),
        new(ContractType.Idmaj, true, false, true, false, IncomeTaxMode.Progressive, 0, true),
        new(ContractType.IncomeTaxExempt, true, true, true, true, IncomeTaxMode.Exempt, 0, true),
        new(ContractType.TemporaryTeacher, false, false, false, false, IncomeTaxMode.FlatRate, 30m, false),
        new(ContractType.PhdStudent, false, false, false, false, IncomeTaxMode.Exempt, 0, false),
    ];

    /// <summary>
    /// This single LeaveRule is shared by all three scales.
    /// </summary>
    private static readonly LeaveRule Leave = new(1.5m, 1.5m, 30);

    /// <summary>Legal content valid from 1 January 2025 (SMIG 17.10 dh/h).</summary>
    public static LegalContent Scale2025 { get; } = new(
        IncomeTaxScale:
        [
            new(40000m, 0m, 0m),
            new(60000m, 10m, 4000m),
            new(80000m, 20m, 10000m),
            new(100000m, 30m, 18000m),
            new(180000m, 34m, 22000m),
            new(null, 37m, 27400m),
        ],
        FamilyDeduction: new FamilyDeductionRule(AnnualPerDependant: 500m, MaxDependants: 6),
        ProfessionalExpenses: Expenses,
        Social: Social,
        Css: null,
        Seniority: Seniority,
        Leave: Leave,
        Severance: Severance,
        Contracts: Contracts,
        HomeLoanDeductionRate: 10m,
        Smig: new SmigRule(HourlyRate: 17.10m, MonthlyHours: 191m));

    /// <summary>Legal content valid from 1 January 2026 (SMIG 17.92 dh/h, family allowance 600 dh).</summary>
    public static LegalContent Scale2026 { get; } = Scale2025 with
    {
        FamilyDeduction = new FamilyDeductionRule(AnnualPerDependant: 600m, MaxDependants: 6),
        Smig = new SmigRule(HourlyRate: 17.92m, MonthlyHours: 191m),
    };

    /// <summary>Legal content for 2023 to 2024 (SMIG 16.29 dh/h, family 360 dh).</summary>
    public static LegalContent Scale2023To2024 { get; } = Scale2025 with
    {
        IncomeTaxScale =
        [
            new(30000m, 0m, 0m),
            new(50000m, 10m, 3000m),
            new(60000m, 20m, 8000m),
            new(80000m, 30m, 14000m),
            new(180000m, 34m, 17200m),
            new(null, 38m, 24400m),
        ],
        FamilyDeduction = new FamilyDeductionRule(AnnualPerDependant: 360m, MaxDependants: 6),
        Smig = new SmigRule(HourlyRate: 16.29m, MonthlyHours: 191m),
    };
}
