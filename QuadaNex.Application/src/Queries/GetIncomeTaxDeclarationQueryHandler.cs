/*
 * Builds the yearly income-tax declaration for an exercice of the current company. It loads the
 * exercice, company, earnings, funds and default profile, then gathers every validated or paid
 * payslip that has a stored result across the exercice's periods. Those payslips are grouped per
 * employee, and their result snapshots are summed into one EmployeeYear each, with exempt
 * earnings, retirement funds, other funds and home-loan amounts split out. Beneficiary annexes,
 * with their employees and municipality codes, are loaded beside them, and everything goes to
 * IncomeTaxDeclarationBuilder, which returns the payload and any conflicts; XML is produced only
 * when no error remains.
 */
using QuadaNex.Application.Declarations;
using QuadaNex.Application.Declarations.IncomeTax9421;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.Payroll;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Application.Queries;

/// <summary>
/// Build the 9.421.S/TS income-tax declaration (XML EDI) of an exercice, from the validated
/// payslips within its periods — the PayrollResult snapshots, not live data.
/// </summary>
public sealed class GetIncomeTaxDeclarationQueryHandler : IHandler<GetIncomeTaxDeclarationQuery, IncomeTaxDeclarationDto>
{
    private readonly IExerciceRepository _exercices;

    private readonly IPeriodRepository _periods;

    private readonly IPayslipRepository _payslips;

    private readonly IEmployeeRepository _employees;

    private readonly IEarningRepository _earnings;

    private readonly IFundRepository _funds;

    private readonly ICompanyRepository _companies;

    private readonly IReferenceItemRepository _references;

    private readonly IProfileRepository _profiles;

    private readonly IIncomeTaxPaymentRepository _incomeTaxPayments;

    private readonly IExerciceBeneficiariesRepository _beneficiaries;

    /// <summary>
    /// Supplies the company id that scopes both the exercice check and the company lookup.
    /// </summary>
    private readonly ICompanyScopeProvider _companyScope;

    public GetIncomeTaxDeclarationQueryHandler(
        IExerciceRepository exercices,
        IPeriodRepository periods,
        IPayslipRepository payslips,
        IEmployeeRepository employees,
        IEarningRepository earnings,
        IFundRepository funds,
        ICompanyRepository companies,
        IReferenceItemRepository references,
        IProfileRepository profiles,
        IIncomeTaxPaymentRepository incomeTaxPayments,
        IExerciceBeneficiariesRepository beneficiaries,
        ICompanyScopeProvider companyScope)
    {
        _exercices = exercices;
        _periods = periods;
        _payslips = payslips;
        _employees = employees;
        _earnings = earnings;
        _funds = funds;
        _companies = companies;
        _references = references;
        _profiles = profiles;
        _incomeTaxPayments = incomeTaxPayments;
        _beneficiaries = beneficiaries;
        _companyScope = companyScope;
    }

    public async Task<IncomeTaxDeclarationDto> HandleAsync(GetIncomeTaxDeclarationQuery query, CancellationToken cancellationToken = default)
    {
        DeclarationCompany declarationCompany;
        Exercice? exercice = await _exercices.GetByIdAsync(query.ExerciceId, cancellationToken);
        // An exercice owned by another company raises the same error as one that does not exist.
        if (exercice is null || exercice.CompanyId != _companyScope.CurrentCompanyId)
        {
            throw new DomainException("The exercice does not exist.");
        }

        Company company = await _companies.GetByIdAsync(_companyScope.CurrentCompanyId, cancellationToken) ?? throw new DomainException("The company does not exist.");
        Guid? municipalityId = company.Address?.MunicipalityId;
        // The code stays null when the company has no address, the address has no municipality, or
        // the reference item is not found.
        string? municipalityCode = municipalityId.HasValue ? (await _references.GetByIdAsync(municipalityId.Value, cancellationToken))?.Code : null;

        IReadOnlyList<Earning> earnings = await _earnings.ListAsync(false, cancellationToken);
        Dictionary<Guid, Earning> earningMap = earnings.ToDictionary(e => e.Id);

        // Payroll lines name earnings by code rather than id, so a case-insensitive code lookup is
        // built; if two earnings share a code ignoring case, the first in list order wins.
        Dictionary<string, Earning> earningByCode = earningMap.Values
            .GroupBy(e => e.Code, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        IReadOnlyList<Fund> funds = await _funds.ListAsync(false, cancellationToken);

        // These codes decide whether a FUND: line is summed into the retirement total or into the
        // other-funds total.
        HashSet<string> retirementCodes = funds.Where(f => f.IsRetirement).Select(f => f.Code).ToHashSet(StringComparer.OrdinalIgnoreCase);

        Profile? profile = await _profiles.GetDefaultAsync(cancellationToken);
        // Without a default profile, 26 days per month is used.
        decimal daysPerMonth = profile?.DaysPerMonth ?? 26m;

        List<Period> periods = (await _periods.ListByExerciceAsync(exercice.Id, cancellationToken)).OrderBy(p => p.Sequence).ToList();

        List<(Period Period, Payslip Payslip)> slips = new();
        foreach (Period period in periods)
        {
            foreach (Payslip payslip in await _payslips.ListByPeriodAsync(period.Id, null, cancellationToken))
            {
                PayslipStatus candidate = payslip.Status;
                // Drafts and slips without a stored result are skipped, so every figure comes from
                // the PayrollResult snapshot and not from live data.
                bool included = candidate == PayslipStatus.Validated || candidate == PayslipStatus.Paid;
                if (included && payslip.Result is not null)
                {
                    slips.Add((period, payslip));
                }
            }
        }

        // Employees are fetched in one call for the distinct ids of the kept slips.
        Dictionary<Guid, Employee> staff = (await _employees.ListByIdsAsync(slips.Select(s => s.Payslip.EmployeeId).Distinct(), cancellationToken))
            .ToDictionary(e => e.Id);
        List<EmployeeYear> years = new();
        foreach (IGrouping<Guid, (Period Period, Payslip Payslip)> group in slips.GroupBy(s => s.Payslip.EmployeeId))
        {
            // Slips whose employee is not returned are dropped without raising an error.
            if (!staff.TryGetValue(group.Key, out Employee? employee))
            {
                continue;
            }

            // Sorting by period sequence and then fortnight makes the last entry the latest slip;
            // its period selects the contract and family situation, and its snapshot gives the
            // professional expense rate.
            List<(Period Period, Payslip Payslip)> ordered = group.OrderBy(s => s.Period.Sequence).ThenBy(s => s.Payslip.Fortnight).ToList();
            (Period lastPeriod, Payslip lastSlip) = ordered[^1];
            List<PayrollResult> results = ordered.Select(s => s.Payslip.Result!).ToList();
            List<Domain.Payroll.PayrollLine> lines = results.SelectMany(r => r.Lines).ToList();

            Dictionary<Guid, decimal> earningAmounts = new();
            // Lines coded "EARNING:<code>" are matched by the text after the prefix, and unknown
            // codes are ignored. Exempt earnings count in full, while Partial ones are capped per
            // line: a line of 1200 with a cap of 1000 adds 1000, and each further line is capped
            // again before summing. Any other regime adds nothing.
            foreach (Domain.Payroll.PayrollLine line in lines.Where(l => l.Code.StartsWith("EARNING:", StringComparison.Ordinal)))
            {
                if (earningByCode.TryGetValue(line.Code["EARNING:".Length..], out Earning? earning))
                {
                    decimal amount = earning.IncomeTax switch
                    {
                        TaxRegime.Exempt => line.EmployeeAmount,
                        TaxRegime.Partial => decimal.Min(line.EmployeeAmount, earning.IncomeTaxExemptCap),
                        _ => decimal.Zero,
                    };
                    // Zero and negative amounts are left out, so an earning appears in the map
                    // only when it added something exempt.
                    if (amount > decimal.Zero)
                    {
                        earningAmounts[earning.Id] = earningAmounts.GetValueOrDefault(earning.Id) + amount;
                    }
                }
            }

            List<Domain.Payroll.PayrollLine> fundLines = lines.Where(l => l.Code.StartsWith("FUND:", StringComparison.Ordinal)).ToList();
            // The contract active at period end is preferred, with period start as a fallback;
            // when neither exists, Permanent is assumed below. A missing family situation gives a
            // null marital status and zero dependants.
            Contract? contract = employee.ContractOn(lastPeriod.EndDate) ?? employee.ContractOn(lastPeriod.StartDate);
            FamilySituation? family = employee.FamilyOn(lastPeriod.EndDate);

            // Totals are summed over all kept results. FUND: lines are split by whether the code
            // after the prefix is a retirement fund, and HOME_LOAN lines are totalled on their
            // own.
            years.Add(new EmployeeYear(
                employee,
                contract?.Type ?? ContractType.Permanent,
                family?.MaritalStatus,
                family?.Dependants ?? 0,
                lastSlip.Result!.Snapshot.ProfessionalExpenseRate,
                results.Sum(r => r.BaseSalary),
                results.Sum(r => r.GrossSalary),
                results.Sum(r => r.TaxableGross),
                results.Sum(r => r.ProfessionalExpenses),
                results.Sum(r => r.NetTaxable),
                results.Sum(r => r.IncomeTax),
                results.Sum(r => r.PaidDays),
                results.Sum(r => r.CnssEmployee),
                results.Sum(r => r.AmoEmployee),
                fundLines.Where(l => retirementCodes.Contains(l.Code["FUND:".Length..])).Sum(l => l.EmployeeAmount),
                fundLines.Where(l => !retirementCodes.Contains(l.Code["FUND:".Length..])).Sum(l => l.EmployeeAmount),
                lines.Where(l => l.Code == "HOME_LOAN").Sum(l => l.EmployeeAmount),
                earningAmounts));
        }

        ExerciceBeneficiaries? annexes = await _beneficiaries.GetByExerciceAsync(exercice.Id, cancellationToken);
        // Employees named in plans or stock options are loaded on their own, apart from the
        // payslip employees; without annexes the map is empty.
        Dictionary<Guid, Employee> annexStaff = annexes is null
            ? new Dictionary<Guid, Employee>()
            : (await _employees.ListByIdsAsync(annexes.Plans.Select(p => p.EmployeeId).Concat(annexes.StockOptions.Select(o => o.EmployeeId)).Distinct(), cancellationToken))
                .ToDictionary(e => e.Id);

        Dictionary<Guid, string> municipalityCodes = new();
        // Each distinct municipality reference of the annex employees is looked up once, and
        // missing or empty codes are left out of the map.
        foreach (Guid municipalityRefId in annexStaff.Values.Select(e => e.Address?.MunicipalityId).Where(id => id.HasValue).Select(id => id!.Value).Distinct())
        {
            string? municipalityCodeValue = (await _references.GetByIdAsync(municipalityRefId, cancellationToken))?.Code;
            if (!string.IsNullOrEmpty(municipalityCodeValue))
            {
                municipalityCodes[municipalityRefId] = municipalityCodeValue;
            }
        }

        declarationCompany = new DeclarationCompany(company, municipalityCode);
        ExerciceDto exerciceDto = ExerciceDto.FromEntity(exercice);
        IReadOnlyList<EmployeeYear> yearsList = years;
        IReadOnlyDictionary<Guid, Earning> earningLookup = earningMap;
        decimal periodDays = daysPerMonth;
        IReadOnlyList<IncomeTaxPayment> payments = await _incomeTaxPayments.ListByExerciceAsync(exercice.Id, cancellationToken);
        (TraitementEtSalaire payload, IReadOnlyList<DeclarationErrorDto> conflicts) = IncomeTaxDeclarationBuilder.Build(
            declarationCompany,
            exerciceDto,
            yearsList,
            earningLookup,
            periodDays,
            payments,
            annexes,
            annexStaff,
            municipalityCodes);
        TraitementEtSalaire traitementEtSalaire = payload;
        IReadOnlyList<DeclarationErrorDto> errors = conflicts;
        // An exercice with no counted payslip always gets this error, and that error in turn
        // withholds the XML below.
        if (years.Count == 0)
        {
            errors = errors.Concat([new DeclarationErrorDto("—", "Exercice", "Aucun bulletin validé dans cet exercice : validez les bulletins avant de déclarer.")]).ToList();
        }

        // The file name is the company name followed by the four-digit year of the exercice end
        // date.
        string fileName = $"{company.Name}_{exercice.EndDate:yyyy}_EDI.xml";

        // The XML is rendered only when there are no errors, but counts and totals from the
        // payload are returned either way. The exempt count adds both exempt lists, and the tax
        // total adds the two withheld-tax fields after casting to decimal.
        return new IncomeTaxDeclarationDto(
            errors.Count == 0 ? IncomeTaxDeclarationBuilder.ToXml(traitementEtSalaire) : null,
            fileName,
            errors,
            traitementEtSalaire.nbrPersoPermanent,
            traitementEtSalaire.nbrStagiaires,
            traitementEtSalaire.nbrPersoOccasionnel,
            traitementEtSalaire.listPersonnelExonere.Count + traitementEtSalaire.listPersonnelExonere5725.Count,
            (decimal)traitementEtSalaire.totalSommePayeRTS,
            (decimal)(traitementEtSalaire.totalMtIrPrelevePP + traitementEtSalaire.totalIrPrelevePO));
    }
}
