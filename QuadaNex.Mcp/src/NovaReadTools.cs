/*
 * Exposes payroll data as MCP tools, each of whose McpServerTool attributes sets ReadOnly. Each
 * tool turns its text and number arguments into a query object, runs it through the shared gateway
 * with the caller's cancellation token, and serializes the answer with ToolSupport.Serialize.
 * Identifiers, dates and enum names arrive as strings and are parsed by ToolSupport helpers while
 * the query is being built, so any parsing failure happens before RunAsync is called. The paged
 * tools share Paging to turn a 1-based page and a requested size into skip and size values. Most
 * tools project their results into anonymous objects, so only the listed members are output; the
 * others serialize the query result as it comes. The gateway is the only state the tools share.
 */
using System.ComponentModel;
using ModelContextProtocol;
using ModelContextProtocol.Server;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Mcp;

/// <summary>
/// Outils de lecture du serveur MCP. Lecture seule.
/// </summary>
[McpServerToolType]
public sealed class NovaReadTools(NovaGateway gateway)
{
    /// <summary>
    /// Holds the gateway that every tool sends its query through; all tools of an instance use the
    /// one gateway passed to the primary constructor.
    /// </summary>
    private NovaGateway gateway = gateway;

    /// <summary>
    /// Converts a 1-based page number and a requested page size into an offset and a bounded size.
    /// For example, page 3 with pageSize 25 gives size 25 and skip (3 - 1) * 25 = 50. A pageSize of
    /// 500 is cut to 100 and one of 0 is raised to 1. A page of 0 or below counts as page 1, giving
    /// skip 0.
    /// </summary>
    private static (int Skip, int Size) Paging(int page, int pageSize)
    {
        // The clamp is applied before the offset is computed, so the skip is always a multiple of
        // the size actually requested from the query.
        var size = Math.Clamp(pageSize, 1, 100);

        return ((Math.Max(page, 1) - 1) * size, size);
    }

    [McpServerTool(Name = "list_exercices", ReadOnly = true)]
    [Description("Exercices (années de paie) du dossier, avec leur identifiant et leur statut.")]
    public async Task<string> ListExercices(CancellationToken cancellationToken = default)
    {
        // There is no filter or paging here: every exercice the query returns is listed, reduced
        // to its identifier, label, dates and status.
        var exercices = await gateway.RunAsync(new GetExercicesQuery(), cancellationToken);

        return ToolSupport.Serialize(exercices
            .Select(e => new { e.Id, e.Label, e.StartDate, e.EndDate, e.Status }));
    }

    [McpServerTool(Name = "list_periods", ReadOnly = true)]
    [Description("Périodes (mois) d'un exercice avec leur identifiant, à utiliser pour les bulletins. Sans exercice : l'exercice ouvert, sinon le dernier.")]
    public async Task<string> ListPeriods(
        [Description("Identifiant de l'exercice (optionnel)")]
        string? exerciceId = null,
        CancellationToken cancellationToken = default)
    {
        // The optional identifier is parsed inside the query constructor call, so a malformed
        // exerciceId stops the tool before the gateway is reached. When no identifier is given,
        // the choice of exercice is left to the query.
        var periods = await gateway.RunAsync(new GetPeriodsQuery(
            ToolSupport.ParseOptionalId(exerciceId, nameof(exerciceId))),
            cancellationToken);

        return ToolSupport.Serialize(periods.Select(p => new
        {
            p.Id,
            p.ExerciceId,
            p.Label,
            p.Year,
            p.Month,
            p.StartDate,
            p.EndDate,
            p.Status
        }));
    }

    [McpServerTool(Name = "list_earnings", ReadOnly = true)]
    [Description("Catalogue des primes, indemnités et avantages en nature de la société : identifiant, code, libellé, nature, montant par défaut ou % du salaire de base, régime IR et CNSS. Sert à choisir la prime à donner avec add_payslip_earning.")]
    public async Task<string> ListEarnings(
        [Description("Seulement les primes actives (défaut)")] bool activeOnly = true,
        CancellationToken cancellationToken = default)
    {
        // The activeOnly flag defaults to true and is forwarded unchanged, so inactive earnings
        // appear only when the caller passes false.
        var earnings = await gateway.RunAsync(new GetEarningsQuery(activeOnly), cancellationToken);

        // The Id kept here is the value the tool description tells callers to hand to
        // add_payslip_earning. Only the listed members are output.
        return ToolSupport.Serialize(earnings.Select(e => new
        {
            e.Id,
            e.Code,
            e.Label,
            e.Kind,
            e.DefaultAmount,
            e.PercentOfBase,
            e.Prorata,
            e.IncomeTax,
            e.IncomeTaxExemptCap,
            e.Cnss,
            e.CnssExemptCap,
            e.IsActive
        }));
    }

    [McpServerTool(Name = "list_funds", ReadOnly = true)]
    [Description("Catalogue des organismes sociaux de la société (mutuelle, retraite complémentaire…) : identifiant, code, libellé, taux ou montants fixes salarié et employeur, déductibilité de l'IR. Sert à choisir l'organisme à donner avec add_payslip_fund.")]
    public async Task<string> ListFunds(
        [Description("Seulement les organismes actifs (défaut)")] bool activeOnly = true,
        CancellationToken cancellationToken = default)
    {
        // Works the same way as list_earnings: activeOnly is forwarded as is, and the projection
        // keeps the rates, fixed amounts and tax-deductibility flags the description promises.
        var funds = await gateway.RunAsync(new GetFundsQuery(activeOnly), cancellationToken);

        return ToolSupport.Serialize(funds.Select(f => new
        {
            f.Id,
            f.Code,
            f.Label,
            f.EmployeeRate,
            f.EmployeeAmount,
            f.EmployerRate,
            f.EmployerAmount,
            f.DeductibleFromTax,
            f.DeductibleCapPercent,
            f.DeductedFromNet,
            f.IsRetirement,
            f.IsActive
        }));
    }

    [McpServerTool(Name = "search_employees", ReadOnly = true)]
    [Description("Recherche paginée de salariés par matricule, nom ou étiquette (mots dans n'importe quel ordre). Retourne matricule, nom, service, fonction, situation, contrat et salaire de base. La recherche par CIN ou numéro CNSS fonctionne mais ces numéros ne sont jamais affichés.")]
    public async Task<string> SearchEmployees(
        [Description("Texte recherché (optionnel)")] string? text = null,
        [Description("Seulement les salariés présents (sans date de sortie)")] bool activeOnly = true,
        [Description("Étiquette (optionnel)")] string? tag = null,
        [Description("Page (1 = première)")] int page = 1,
        [Description("Taille de page (1-100)")] int pageSize = 25,
        CancellationToken cancellationToken = default)
    {
        // The query takes its arguments in a different order from the tool: text, activeOnly,
        // skip, size and then tag. Keep that order if parameters are added.
        var (skip, size) = Paging(page, pageSize);
        var result = await gateway.RunAsync(new GetEmployeesPageQuery(text, activeOnly, skip, size, tag), cancellationToken);

        // Total is passed through as the query reports it, next to the projected page. Only the
        // members listed below reach the output, so any other member of the employee DTO is
        // dropped here.
        return ToolSupport.Serialize(new
        {
            result.Total,
            Items = result.Items.Select(e => new
            {
                e.Id,
                e.Number,
                e.FullName,
                e.Department,
                e.JobTitle,
                e.HireDate,
                e.TerminationDate,
                e.Situation,
                e.ContractType,
                e.CurrentSalary,
                e.Tags
            })
        });
    }

    [McpServerTool(Name = "get_employee", ReadOnly = true)]
    [Description("Situation professionnelle d'un salarié : poste, contrat en cours, salaire de base, situation de famille. Aucune donnée d'identité sensible.")]
    public async Task<string> GetEmployee(
        [Description("Identifiant du salarié")] string id,
        CancellationToken cancellationToken = default)
    {
        // An identifier that parses but matches no employee yields null from the query. That null
        // is turned into an McpException carrying a user-facing message instead of an empty
        // result.
        var employee = await gateway.RunAsync(new GetEmployeeQuery(ToolSupport.ParseId(id, nameof(id))), cancellationToken)
            ?? throw new McpException("Salarié introuvable.");

        // Today's local date is read once, so the contract, salary and family selections below are
        // all judged against the same day.
        var today = DateTime.Today;
        // This picks, among the contracts covering today, the one with the latest StartDate. If
        // none covers today, it falls back to the latest-starting contract overall. Example:
        // contract A started first and contract B later, and both have ended, so B is returned.
        // OrderBy is stable, so on equal start dates the later one in list order wins. An empty
        // list gives null, and Contract is then output as null.
        var contract = employee.Contracts
                           .Where(c => c.CoversDay(today))
                           .OrderBy(c => c.StartDate)
                           .LastOrDefault()
                       ?? employee.Contracts.OrderBy(c => c.StartDate).LastOrDefault();
        // This takes the latest salary already in effect on or before today. If every salary
        // starts in the future, the fallback uses FirstOrDefault and so takes the earliest, the
        // next one to apply, unlike the contract fallback, which takes the latest. With no
        // salaries at all, BaseSalary and SalaryEffectiveFrom are both output as null.
        var salary = employee.Salaries
                         .Where(s => s.EffectiveFrom <= today)
                         .OrderBy(s => s.EffectiveFrom)
                         .LastOrDefault()
                     ?? employee.Salaries.OrderBy(s => s.EffectiveFrom).FirstOrDefault();
        // Unlike contracts and salaries, family situations have no fallback. If every entry starts
        // after today, or there are none, Family is output as null.
        var family = employee.Families
                         .Where(f => f.EffectiveFrom <= today)
                         .OrderBy(f => f.EffectiveFrom)
                         .LastOrDefault();

        // The nested contract is reduced to five members. The null checks here mirror the
        // selections above, so a missing contract, salary or family yields null members rather
        // than an error.
        return ToolSupport.Serialize(new
        {
            employee.Id,
            employee.Number,
            employee.FirstName,
            employee.LastName,
            employee.Department,
            employee.JobTitle,
            employee.HireDate,
            employee.TerminationDate,
            employee.Situation,
            employee.PaymentMethod,
            employee.Tags,
            Contract = contract is null
                ? null
                : new
                {
                    contract.Type,
                    contract.Frequency,
                    contract.StartDate,
                    contract.EndDate,
                    contract.Regime
                },
            /* Le salaire de base n'est pas une donnée d'identité sensible. */
            BaseSalary = salary?.BaseSalary,
            SalaryEffectiveFrom = salary?.EffectiveFrom,
            Family = family is null
                ? null
                : new { family.MaritalStatus, family.Children, family.Dependants }
        });
    }

    [McpServerTool(Name = "get_period_summary", ReadOnly = true)]
    [Description("Résumé d'une période : nombre de bulletins par statut (brouillon, calculé, validé, payé) et totaux brut, IR, net et charges patronales des bulletins calculés.")]
    public async Task<string> GetPeriodSummary(
        [Description("Identifiant de la période (voir list_periods)")] string periodId,
        CancellationToken cancellationToken = default)
    {
        // The payslips page query is reused with no fortnight, status, text or tag filter, asking
        // for a one-item page at offset zero. The page items are discarded and only its Summary is
        // serialized.
        var summary = (await gateway.RunAsync(new GetPayslipsPageQuery(
            ToolSupport.ParseId(periodId, nameof(periodId)), null, null, null, 0, 1, null),
            cancellationToken)).Summary;

        return ToolSupport.Serialize(summary);
    }

    [McpServerTool(Name = "list_payslips", ReadOnly = true)]
    [Description("Liste paginée des bulletins d'une période avec statut, brut, IR et net.")]
    public async Task<string> ListPayslips(
        [Description("Identifiant de la période (voir list_periods)")] string periodId,
        [Description("Statut : Draft, Calculated, Validated, Paid (optionnel)")] string? status = null,
        [Description("Recherche par mots : numéro de bulletin, matricule, nom (optionnel)")] string? text = null,
        [Description("Quinzaine : 0 mensuel, 1 ou 2 (optionnel : toutes)")] int? fortnight = null,
        [Description("Étiquette (optionnel)")] string? tag = null,
        [Description("Page (1 = première)")] int page = 1,
        [Description("Taille de page (1-100)")] int pageSize = 25,
        CancellationToken cancellationToken = default)
    {
        // Arguments map in the query's order: period, fortnight, status, text, skip, size and tag.
        // The fortnight is forwarded unchecked, while the status text is parsed into
        // PayslipStatus. A null status is passed on as an optional value.
        var (skip, size) = Paging(page, pageSize);
        var result = await gateway.RunAsync(new GetPayslipsPageQuery(
            ToolSupport.ParseId(periodId, nameof(periodId)), fortnight,
            ToolSupport.ParseOptionalEnum<PayslipStatus>(status, nameof(status)), text, skip, size, tag),
            cancellationToken);

        // Total is the query's figure, output next to the projected items. Each item keeps the
        // identifiers, fortnight, status and the four amounts the description lists.
        return ToolSupport.Serialize(new
        {
            result.Total,
            Items = result.Items.Select(p => new
            {
                p.Id,
                p.Number,
                p.EmployeeId,
                p.EmployeeNumber,
                p.EmployeeName,
                p.Fortnight,
                p.Status,
                p.GrossSalary,
                p.IncomeTax,
                p.NetSalary,
                p.EmployerContributions
            })
        });
    }

    [McpServerTool(Name = "get_payslip", ReadOnly = true)]
    [Description("Détail d'un bulletin : variables saisies (jours, heures, avance, heures supplémentaires), totaux et lignes du calcul rubrique par rubrique.")]
    public async Task<string> GetPayslip(
        [Description("Identifiant du bulletin")] string id,
        CancellationToken cancellationToken = default)
    {
        // As in get_employee, an unknown identifier comes back as null and is reported through an
        // McpException.
        var payslip = await gateway.RunAsync(new GetPayslipQuery(ToolSupport.ParseId(id, nameof(id))), cancellationToken)
            ?? throw new McpException("Bulletin introuvable.");

        // The termination input is not output; HasTermination only says whether one is set. When
        // the payslip has no Result, Result is output as null and the line projection is not
        // evaluated.
        return ToolSupport.Serialize(new
        {
            payslip.Id,
            payslip.Number,
            payslip.EmployeeId,
            payslip.EmployeeNumber,
            payslip.EmployeeName,
            payslip.PeriodId,
            payslip.PeriodLabel,
            payslip.Fortnight,
            payslip.Status,
            payslip.IsEditable,
            payslip.ValidatedAt,
            Inputs = new
            {
                payslip.Inputs.UnpaidDays,
                payslip.Inputs.WorkedHolidays,
                payslip.Inputs.DaysWorked,
                payslip.Inputs.HoursWorked,
                payslip.Inputs.Advance,
                payslip.Inputs.Overtime,
                payslip.Inputs.Earnings,
                payslip.Inputs.Funds,
                HasTermination = payslip.Inputs.Termination is not null
            },
            Result = payslip.Result is null
                ? null
                : new
                {
                    payslip.Result.PaidDays,
                    payslip.Result.BaseSalary,
                    payslip.Result.OvertimeAmount,
                    payslip.Result.SeniorityAmount,
                    payslip.Result.EarningsAmount,
                    payslip.Result.GrossSalary,
                    payslip.Result.TaxableGross,
                    payslip.Result.CnssEmployee,
                    payslip.Result.AmoEmployee,
                    payslip.Result.IncomeTax,
                    payslip.Result.Css,
                    payslip.Result.FundsEmployee,
                    payslip.Result.Advance,
                    payslip.Result.Rounding,
                    payslip.Result.NetSalary,
                    payslip.Result.EmployerContributions,
                    payslip.Result.TotalDeductions,
                    Lines = payslip.Result.Lines.Select(l => new
                    {
                        l.Code,
                        l.Label,
                        l.Category,
                        l.Base,
                        l.Rate,
                        l.EmployeeAmount,
                        l.EmployerAmount
                    })
                }
        });
    }

    [McpServerTool(Name = "list_alerts", ReadOnly = true)]
    [Description("Alertes du personnel les plus urgentes d'abord : départ à la retraite, salaire sous le SMIG, informations manquantes, retour de congé maternité, fin de contrat ANAPEC, RIB invalide. Le message dit ce qui manque, jamais la valeur.")]
    public async Task<string> ListAlerts(
        [Description("Nature : BankAccount, MissingInformation… (optionnel, valeurs listées en cas d'erreur)")] string? kind = null,
        [Description("Recherche par mots dans le salarié ou le message (optionnel)")] string? text = null,
        [Description("Page (1 = première)")] int page = 1,
        [Description("Taille de page (1-100)")] int pageSize = 25,
        CancellationToken cancellationToken = default)
    {
        // Paging is computed before the kind text is parsed into EmployeeAlertKind, but both
        // happen before the gateway call.
        var (skip, size) = Paging(page, pageSize);
        // The last argument (Today) is left null, so alerts are computed as of today. All and Counts
        // are passed through alongside the page, so totals per kind stay visible while Items is
        // filtered and paged.
        var result = await gateway.RunAsync(new GetEmployeeAlertsPageQuery(
            ToolSupport.ParseOptionalEnum<EmployeeAlertKind>(kind, nameof(kind)), text, skip, size, null),
            cancellationToken);

        // Items keeps six members per alert, while Total, All and Counts are passed through as the
        // query returns them.
        return ToolSupport.Serialize(new
        {
            result.Total,
            result.All,
            result.Counts,
            Items = result.Items.Select(a => new { a.Kind, a.Level, a.EmployeeId, a.Subject, a.Message, a.Date })
        });
    }

    [McpServerTool(Name = "get_leave_balances", ReadOnly = true)]
    [Description("Soldes de congés payés de tous les salariés à la fin d'un exercice (reporté, acquis, pris, solde, en jours).")]
    public async Task<string> GetLeaveBalances(
        [Description("Identifiant de l'exercice (voir list_exercices)")] string exerciceId,
        CancellationToken cancellationToken = default)
    {
        // No projection is applied here or in the other summary tools below. What reaches the
        // output is therefore decided by the query's result type and by ToolSupport.Serialize.
        var balances = await gateway.RunAsync(
            new GetLeaveBalancesQuery(ToolSupport.ParseId(exerciceId, nameof(exerciceId))),
            cancellationToken);

        return ToolSupport.Serialize(balances);
    }

    [McpServerTool(Name = "get_dashboard", ReadOnly = true)]
    [Description("Chiffres de la paie d'un exercice par mois (bulletins validés : brut, net, IR, CNSS, AMO, effectif), comparés à l'exercice précédent. Sans exercice : l'exercice ouvert, sinon le dernier.")]
    public async Task<string> GetDashboard(
        [Description("Identifiant de l'exercice (optionnel)")] string? exerciceId = null,
        CancellationToken cancellationToken = default)
    {
        // A null dashboard, meaning the query found no exercice to report on, is turned into an
        // McpException rather than serialized as null.
        var dashboard = await gateway.RunAsync(new GetPayrollDashboardQuery(
            ToolSupport.ParseOptionalId(exerciceId, nameof(exerciceId))),
            cancellationToken)
            ?? throw new McpException("Aucun exercice.");

        return ToolSupport.Serialize(dashboard);
    }

    [McpServerTool(Name = "get_headcount_stats", ReadOnly = true)]
    [Description("Statistiques du personnel, en effectifs et pourcentages seulement : répartition par sexe, tranche d'âge, ancienneté, contrat et service, âge moyen et ancienneté moyenne. Ne nomme aucun salarié : pour qui est concerné, utiliser search_employees. Les sexes et dates de naissance non renseignés sont comptés à part.")]
    public async Task<string> GetHeadcountStats(
        [Description("Seulement les salariés présents (sans date de sortie)")] bool activeOnly = true,
        [Description("Situation à cette date (yyyy-MM-dd), par défaut aujourd'hui")] string? date = null,
        CancellationToken cancellationToken = default)
    {
        // A missing, empty or whitespace-only date is sent as null, leaving the default date to
        // the query. Any other text must parse, or the tool stops before the gateway call.
        var stats = await gateway.RunAsync(
            new GetHeadcountStatsQuery(activeOnly,
                string.IsNullOrWhiteSpace(date) ? null : ToolSupport.ParseDate(date, nameof(date))),
            cancellationToken);

        return ToolSupport.Serialize(stats);
    }

    [McpServerTool(Name = "simulate_salary", ReadOnly = true)]
    [Description("Simule un mois complet (sans absence ni cumul) : du salaire de base au net à payer, ou du net souhaité au salaire de base. Ne modifie rien. Sans rubrique ni organisme social.")]
    public async Task<string> SimulateSalary(
        [Description("Montant : salaire de base, ou net à payer si amountIsNet")] decimal amount,
        [Description("Le montant est le net à payer (sinon le salaire de base)")] bool amountIsNet = false,
        [Description("Date de la simulation (yyyy-MM-dd), détermine les paramètres légaux ; par défaut aujourd'hui")] string? date = null,
        [Description("Type de contrat (Permanent par défaut)")] string contract = "Permanent",
        [Description("Fréquence de paie : Monthly (par défaut), Daily, Weekly, Fortnightly")] string frequency = "Monthly",
        [Description("Nombre de personnes à charge")] int dependants = 0,
        [Description("Date d'embauche (yyyy-MM-dd), pour la prime d'ancienneté (optionnel)")] string? hireDate = null,
        [Description("Identifiant du profil de paie (optionnel : profil par défaut)")] string? profileId = null,
        CancellationToken cancellationToken = default)
    {
        // Zero and negative amounts are rejected before anything is parsed or queried. For
        // example, amount 0 throws at once, even if the other arguments are valid.
        if (amount <= 0)
        {
            throw new McpException("Le montant doit être positif.");
        }

        // Here the date defaults to DateTime.Today when blank, and contract and frequency are
        // required enum names parsed from their default strings. The sixth argument is left null.
        // Dependants are floored at zero, so -2 becomes 0. The earnings and fund lists are empty
        // arrays and the final flag is false, which matches the description's simulation without
        // earnings or social funds.
        var simulation = await gateway.RunAsync(new SimulateSalaryQuery(
            string.IsNullOrWhiteSpace(date) ? DateTime.Today : ToolSupport.ParseDate(date, nameof(date)),
            amount,
            amountIsNet,
            ToolSupport.ParseEnum<ContractType>(contract, nameof(contract)),
            ToolSupport.ParseEnum<PaymentFrequency>(frequency, nameof(frequency)),
            null,
            ToolSupport.ParseOptionalId(profileId, nameof(profileId)),
            Math.Max(dependants, 0),
            string.IsNullOrWhiteSpace(hireDate) ? null : ToolSupport.ParseDate(hireDate, nameof(hireDate)),
            Array.Empty<SimulatedEarning>(),
            Array.Empty<Guid>(),
            false),
            cancellationToken);
        // BaseSalary and EmployerCost are read from the simulation, not echoed from amount, while
        // the gross-to-net figures and lines come from its Result.
        var result = simulation.Result;

        return ToolSupport.Serialize(new
        {
            simulation.BaseSalary,
            simulation.EmployerCost,
            simulation.LegalParametersLabel,
            simulation.LegalParametersStatus,
            result.GrossSalary,
            result.CnssEmployee,
            result.AmoEmployee,
            result.IncomeTax,
            result.Css,
            result.NetSalary,
            result.EmployerContributions,
            Lines = result.Lines.Select(l => new
            {
                l.Code,
                l.Label,
                l.Category,
                l.Base,
                l.Rate,
                l.EmployeeAmount,
                l.EmployerAmount
            })
        });
    }
}
