using System.Collections.Generic;
using System.Linq;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Domain.Payroll;

/// <summary>Complete legal rule set, one per SMIG valid-from date.</summary>
public sealed record LegalContent(
    IReadOnlyList<IncomeTaxBracket> IncomeTaxScale,
    FamilyDeductionRule FamilyDeduction,
    IReadOnlyList<ProfessionalExpenseRule> ProfessionalExpenses,
    SocialRates Social,
    CssRule? Css,
    IReadOnlyList<SeniorityBracket> Seniority,
    LeaveRule Leave,
    SeveranceRule Severance,
    IReadOnlyList<ContractRule> Contracts,
    decimal HomeLoanDeductionRate,
    SmigRule? Smig = null)
{
    /// <summary>Contract-type rule for one type.</summary>
    public ContractRule RuleOf(ContractType type)
        => Contracts.FirstOrDefault(c => c.Type == type)
           ?? throw new DomainException($"No legal rule for the contract type {type}.");

    /// <summary>Income-tax band covering this annual net base.</summary>
    public IncomeTaxBracket BracketFor(decimal annualNet)
        => IncomeTaxScale.OrderBy(b => b.UpTo ?? decimal.MaxValue)
               .FirstOrDefault(b => b.UpTo is null || annualNet <= b.UpTo)
           ?? throw new DomainException("The income tax scale has no band for this income.");
}
