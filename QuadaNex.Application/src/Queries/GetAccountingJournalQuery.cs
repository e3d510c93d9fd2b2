/*
 * Builds the payroll journal for one period, using the current company's scope. It keeps validated
 * or paid payslips that have a result, and optionally narrows them to employees carrying an
 * analysis tag. It then loads account settings and the earning and fund catalogues keyed by code,
 * and hands everything to PayrollJournalBuilder.Build. When no payslip remains, the returned
 * journal carries a single error message whose wording depends on whether a tag was given.
 */
using QuadaNex.Application.Accounting;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Queries;

/// <summary>Journal de paie d'une période (bulletins validés), avec les écritures calculées.</summary>
/// <param name="Tag">Étiquette d'analyse. Indiqué, le journal est tenu pour ses porteurs ; laissé vide, pour toute l'entreprise.</param>
public sealed record GetAccountingJournalQuery(Guid PeriodId, string? Tag = null) : IQuery<AccountingJournalDto>;

public sealed class GetAccountingJournalQueryHandler : IHandler<GetAccountingJournalQuery, AccountingJournalDto>
{
    private readonly IPeriodRepository periods;
    private readonly IPayslipRepository payslips;
    private readonly IAccountingSettingsRepository settings;
    private readonly IEarningRepository earnings;
    private readonly IFundRepository funds;
    private readonly IEmployeeRepository employees;
    private readonly ICompanyScopeProvider companyScope;

    public GetAccountingJournalQueryHandler(IPeriodRepository periods, IPayslipRepository payslips, IAccountingSettingsRepository settings,
        IEarningRepository earnings, IFundRepository funds, IEmployeeRepository employees, ICompanyScopeProvider companyScope)
    {
        this.periods = periods; this.payslips = payslips; this.settings = settings; this.earnings = earnings; this.funds = funds; this.employees = employees; this.companyScope = companyScope;
    }

    public async Task<AccountingJournalDto> HandleAsync(GetAccountingJournalQuery query, CancellationToken cancellationToken = default)
    {
        var period = await PayslipSupport.GetPeriodAsync(periods, query.PeriodId, companyScope.CurrentCompanyId, cancellationToken);
        var all = await payslips.ListByPeriodAsync(period.Id, null, cancellationToken);
        // Only validated or paid payslips that carry a computed result feed the journal.
        // Drafts and payslips without a result are dropped.
        var payslipList = all.Where(p => p.Status is Domain.Enums.PayslipStatus.Validated or Domain.Enums.PayslipStatus.Paid && p.Result is not null).ToList();

        // Étiquette d'analyse : le journal ne compte que les salariés qui la portent.
        var tag = query.Tag?.Trim();
        // A tag made only of spaces trims to empty, so "  " is handled as no tag and the journal
        // covers the whole company.
        if (!string.IsNullOrEmpty(tag))
        {
            var payslipEmployees = await employees.ListByIdsAsync(payslipList.Select(p => p.EmployeeId).Distinct(), cancellationToken);
            // The match ignores case under the current culture, so an employee tagged "Paris" is
            // kept for a query tag of "paris".
            var carriers = payslipEmployees.Where(e => e.Tags.Contains(tag, StringComparer.CurrentCultureIgnoreCase)).Select(e => e.Id).ToHashSet();
            payslipList = payslipList.Where(p => carriers.Contains(p.EmployeeId)).ToList();
        }

        var acct = await settings.GetAsync(cancellationToken);
        // Without settings the builder receives an empty account map instead of null.
        var accounts = acct?.Accounts ?? new Dictionary<AccountKey, string>();

        var earningList = await earnings.ListAsync(false, cancellationToken);
        // Grouping before ToDictionary keeps codes that differ only by case, such as "PRIME" and
        // "prime", from throwing on a duplicate key. The first entry of each group wins. The fund
        // catalogue below follows the same rule.
        var earningTypes = earningList.GroupBy(e => e.Code, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
        var fundList = await funds.ListAsync(false, cancellationToken);
        var fundTypes = fundList.GroupBy(f => f.Code, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        var dto = PayrollJournalBuilder.Build(period.Label, period.EndDate, payslipList, accounts, earningTypes, fundTypes);
        // The builder still runs on an empty list. The `with` expression then replaces any Errors
        // it produced with this single message.
        if (payslipList.Count == 0)
        {
            dto = dto with { Errors = new[] { string.IsNullOrEmpty(tag)
                ? $"Aucun bulletin validé en {period.Label} : validez les bulletins avant de passer les écritures."
                : $"Aucun bulletin validé en {period.Label} pour l'étiquette « {tag} »." } };
        }
        return dto;
    }
}
