namespace QuadaNex.Domain.Payroll;

/// <summary>
/// The social-insurance, medical-insurance and occupational-training rates, with the
/// monthly ceiling they apply under, and the employers' family-allowance contribution.
/// </summary>
public sealed record SocialRates(
    decimal MonthlyCeiling,
    decimal ShortTermEmployee,
    decimal LongTermEmployee,
    decimal JobLossEmployee,
    decimal ShortTermEmployer,
    decimal LongTermEmployer,
    decimal JobLossEmployer,
    decimal FamilyAllowances,
    decimal Training,
    decimal AmoEmployee,
    decimal AmoEmployer,
    decimal AmoSolidarity);
