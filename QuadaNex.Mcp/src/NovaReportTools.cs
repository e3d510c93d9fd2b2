/*
 * Exposes read-only MCP tools over a payroll backend. Each tool sends one or more query objects
 * through the shared gateway and reshapes the result into an anonymous object that
 * ToolSupport.Serialize turns into the returned string. Identifiers and dates are parsed through
 * ToolSupport before any query is built, and bad or missing arguments raise McpException. The
 * tools cover a period's accounting journal, checks before two declaration kinds, the legal
 * parameter sets in force at a date, company payroll settings, a per-employee comparison of two
 * periods, and a step-by-step French explanation of one payslip. The only state the tools share is
 * the injected gateway.
 */
using System.ComponentModel;
using ModelContextProtocol;
using ModelContextProtocol.Server;
using QuadaNex.Application.Queries;

namespace QuadaNex.Mcp;

/// <summary>
/// Comptabilisation de paie, déclarations légales, paramétrage et
/// contrôle de cohérence d'une paie.
/// </summary>
[McpServerToolType]
public sealed class NovaReportTools
{
    /// <summary>
    /// Every tool sends its queries through this gateway, so one tool call can mean several
    /// separate gateway calls.
    /// </summary>
    private readonly NovaGateway gateway;

    public NovaReportTools(NovaGateway gateway) => this.gateway = gateway;

    /// <summary>
    /// The period id is parsed while the query is being built, so a malformed id fails before any
    /// gateway call. A blank or whitespace tag becomes null, so it is sent as no filter rather than
    /// as an empty tag.
    /// </summary>
    [McpServerTool(Name = "get_accounting_journal", ReadOnly = true),
     Description("Journal comptable de paie d'une période (bulletins validés) : une ligne par compte avec débit et crédit, total, équilibre et erreurs qui bloquent l'export (compte manquant, écart). Avec une étiquette, seulement les salariés qui la portent.")]
    public async Task<string> GetAccountingJournal(
        [Description("Identifiant de la période (voir list_periods)")] string periodId,
        [Description("Étiquette (optionnel)")] string? tag = null,
        CancellationToken cancellationToken = default)
    {
        var journal = await gateway.RunAsync(
            new GetAccountingJournalQuery(ToolSupport.ParseId(periodId, "periodId"), string.IsNullOrWhiteSpace(tag) ? null : tag),
            cancellationToken);

        // Only account, label, debit and credit are projected from each journal line, so other
        // line fields never reach the output.
        return ToolSupport.Serialize(new
        {
            journal.PeriodLabel,
            journal.Date,
            journal.Payslips,
            journal.TotalDebit,
            journal.TotalCredit,
            journal.IsBalanced,
            journal.Errors,
            Lines = journal.Lines.Select(l => new { l.Account, l.Label, l.Debit, l.Credit })
        });
    }

    /// <summary>
    /// Returns only the check results, never the declaration file itself.
    /// </summary>
    [McpServerTool(Name = "check_declarations", ReadOnly = true),
     Description("Contrôles avant une déclaration, sans renvoyer le fichier : ce qui manque (CIN, CNSS, adresse, commune, code EDI…) et les avertissements. kind = IncomeTax9421 (avec exerciceId) ou Cimr (avec year et quarter 1 à 4). La déclaration CNSS (DAMANCOM) part d'un fichier préétabli : elle se fait dans le logiciel.")]
    public async Task<string> CheckDeclarations(
        [Description("IncomeTax9421 ou Cimr")] string kind,
        [Description("Identifiant de l'exercice (IncomeTax9421, voir list_exercices)")] string? exerciceId = null,
        [Description("Année (Cimr)")] int? year = null,
        [Description("Trimestre 1 à 4 (Cimr)")] int? quarter = null,
        CancellationToken cancellationToken = default)
    {
        // The kind is trimmed and lower-cased first, so " CIMR ", "Cimr" and the short form "9421"
        // are all accepted.
        switch (kind.Trim().ToLowerInvariant())
        {
            case "incometax9421" or "9421":
                // A null exerciceId throws here with a message specific to 9421. A non-null but
                // malformed value goes on to ParseId.
                var irDeclaration = await gateway.RunAsync(
                    new GetIncomeTaxDeclarationQuery(ToolSupport.ParseId(exerciceId ?? throw new McpException("exerciceId est obligatoire pour l'état 9421."), "exerciceId")),
                    cancellationToken);
                // Valid means no errors at all. No warnings are returned for this kind.
                return ToolSupport.Serialize(new
                {
                    Kind = "IncomeTax9421",
                    Valid = irDeclaration.Errors.Count == 0,
                    irDeclaration.FileName,
                    irDeclaration.Permanent,
                    irDeclaration.Interns,
                    irDeclaration.Occasional,
                    irDeclaration.Exempt,
                    irDeclaration.GrossTotal,
                    irDeclaration.IncomeTaxTotal,
                    Errors = irDeclaration.Errors.Select(e => new { e.Number, e.Name, e.Message })
                });

            case "cimr":
                // Only presence is checked here. Year and quarter are passed to the query
                // unchanged.
                if (year is null || quarter is null)
                    throw new McpException("year et quarter sont obligatoires pour la CIMR.");

                var cimrDeclaration = await gateway.RunAsync(
                    new GetCimrDeclarationQuery(year.Value, quarter.Value),
                    cancellationToken);
                // Warnings do not affect Valid. They are returned separately from the errors.
                return ToolSupport.Serialize(new
                {
                    Kind = "Cimr",
                    Valid = cimrDeclaration.Errors.Count == 0,
                    cimrDeclaration.FileName,
                    cimrDeclaration.Year,
                    cimrDeclaration.Quarter,
                    cimrDeclaration.Employees,
                    cimrDeclaration.Lines,
                    cimrDeclaration.TotalSalary,
                    Errors = cimrDeclaration.Errors.Select(e => new { e.Number, e.Name, e.Message }),
                    Warnings = cimrDeclaration.Warnings.Select(e => new { e.Number, e.Name, e.Message })
                });

            default:
                throw new McpException("kind invalide : IncomeTax9421 ou Cimr.");
        }
    }

    [McpServerTool(Name = "get_legal_parameters", ReadOnly = true),
     Description("Paramètres légaux : la liste des jeux (code, validité, statut, source) et le contenu de celui en vigueur à une date (barème IR, déductions pour charges de famille, frais professionnels, taux et plafonds CNSS et AMO, CSS, ancienneté, congés, indemnités de licenciement, SMIG, règles par contrat).")]
    public async Task<string> GetLegalParameters(
        [Description("Date (yyyy-MM-dd), par défaut aujourd'hui")] string? date = null,
        [Description("Renvoyer le contenu complet du jeu en vigueur")] bool includeContent = true,
        CancellationToken cancellationToken = default)
    {
        // With no date given, the local current day is used.
        var day = string.IsNullOrWhiteSpace(date) ? DateTime.Today : ToolSupport.ParseDate(date, "date");

        var versions = await gateway.RunAsync(new GetLegalParametersQuery(), cancellationToken);

        // A set is in force when it starts on or before the day and either has no end or ends on
        // or after it. Only the date parts are compared, so a time component cannot exclude a
        // boundary day. When several sets match, the latest start wins. For example, an open-ended
        // set from January of one year and a set covering all of the next year both match mid-way
        // through the next year, and the second is chosen.
        var effective = versions
            .Where(v => v.ValidFrom.Date <= day.Date && (v.ValidTo is null || v.ValidTo.Value.Date >= day.Date))
            .OrderByDescending(v => v.ValidFrom)
            .FirstOrDefault();

        // Versions are always listed by ascending start, whatever order the query returned them
        // in. Effective is null when no set covers the day. With includeContent false, the code,
        // label and status are still returned, but the content is not.
        return ToolSupport.Serialize(new
        {
            Date = day,
            Versions = versions.OrderBy(v => v.ValidFrom).Select(v => new
            {
                v.Code,
                v.Label,
                v.ValidFrom,
                v.ValidTo,
                v.Status,
                v.Source
            }),
            Effective = effective is null
                ? null
                : new
                {
                    effective.Code,
                    effective.Label,
                    effective.Status,
                    Content = includeContent ? effective.Content : null
                }
        });
    }

    [McpServerTool(Name = "get_payroll_settings", ReadOnly = true),
     Description("Paramétrage de la paie de la société : profils (base de jours et d'heures, semaine de travail, régularisation de l'IR, arrondi, modèle de bulletin), rubriques (indemnités et primes avec leur régime IR et CNSS) et organismes sociaux (taux, montants, comptes). Pour choisir un profil ou expliquer un calcul.")]
    public async Task<string> GetPayrollSettings(CancellationToken cancellationToken = default)
    {
        // The three queries run one after another. Inactive earnings and funds are excluded by the
        // queries themselves, and the results are serialized as returned.
        var profiles = await gateway.RunAsync(new GetProfilesQuery(), cancellationToken);
        var earnings = await gateway.RunAsync(new GetEarningsQuery(ActiveOnly: true), cancellationToken);
        var funds = await gateway.RunAsync(new GetFundsQuery(ActiveOnly: true), cancellationToken);

        return ToolSupport.Serialize(new { profiles, earnings, funds });
    }

    [McpServerTool(Name = "compare_periods", ReadOnly = true),
     Description("Compare les bulletins de deux périodes salarié par salarié (net et brut) pour repérer les écarts avant de valider : plus gros écarts, salariés nouveaux ou absents d'une période. Les bulletins non calculés sont ignorés.")]
    public async Task<string> ComparePeriods(
        [Description("Période à contrôler (voir list_periods)")] string periodId,
        [Description("Période de référence, en général le mois précédent")] string otherPeriodId,
        [Description("Écart du net en pourcentage à partir duquel un salarié est signalé")] decimal thresholdPercent = 5m,
        [Description("Nombre maximum de salariés renvoyés (1-100)")] int top = 20,
        CancellationToken cancellationToken = default)
    {
        var current = await gateway.RunAsync(
            new GetPayslipsQuery(PeriodId: ToolSupport.ParseId(periodId, "periodId")),
            cancellationToken);
        var other = await gateway.RunAsync(
            new GetPayslipsQuery(PeriodId: ToolSupport.ParseId(otherPeriodId, "otherPeriodId")),
            cancellationToken);

        // Payslips with an empty employee id are dropped. Several payslips for the same employee
        // in one period are summed, taking the number and name from the first one. A null gross or
        // net counts as zero in the sums.
        var now = current.Where(p => p.EmployeeId != Guid.Empty)
            .GroupBy(p => p.EmployeeId)
            .ToDictionary(g => g.Key, g => (Number: g.First().EmployeeNumber, Name: g.First().EmployeeName,
                Gross: g.Sum(p => p.GrossSalary ?? 0), Net: g.Sum(p => p.NetSalary ?? 0)));
        var before = other.Where(p => p.EmployeeId != Guid.Empty)
            .GroupBy(p => p.EmployeeId)
            .ToDictionary(g => g.Key, g => (Number: g.First().EmployeeNumber, Name: g.First().EmployeeName,
                Gross: g.Sum(p => p.GrossSalary ?? 0), Net: g.Sum(p => p.NetSalary ?? 0)));

        // Item1 to Item4 are the tuple's Number, Name, Gross and Net. Only employees present in
        // both periods are compared. The percentage is left null when the earlier net is zero,
        // which avoids a division by zero. For example, a net of 10000 before and 10600 now gives
        // a delta of 600, and 600 / 10000 * 100 gives 6.00.
        var changed = now.Where(x => before.ContainsKey(x.Key))
            .Select(x =>
            {
                var old = before[x.Key];
                var net = x.Value.Item4 - old.Item4;
                return new
                {
                    Number = x.Value.Item1,
                    Name = x.Value.Item2,
                    NetBefore = old.Item4,
                    NetNow = x.Value.Item4,
                    NetDelta = net,
                    NetDeltaPercent = old.Item4 == 0 ? null : (decimal?)Math.Round(net / old.Item4 * 100, 2),
                    GrossBefore = old.Item3,
                    GrossNow = x.Value.Item3
                };
            })
            .ToList();

        // An employee is flagged when the absolute percentage reaches the threshold, so with 5 a
        // change of 6.00 is flagged and 4.99 is not. When no percentage exists, any nonzero delta
        // is flagged instead. Flagged employees are sorted by the absolute amount, not by the
        // percentage.
        var biggest = changed
            .Where(c => c.NetDeltaPercent is not null
                ? Math.Abs(c.NetDeltaPercent.Value) >= thresholdPercent
                : c.NetDelta != 0)
            .OrderByDescending(c => Math.Abs(c.NetDelta))
            .ToList();

        // Compared counts every employee in both periods. Both totals include new and missing
        // employees. The New and Missing lists stop at 50 entries. top is clamped, so 0 returns 1
        // entry and 500 returns 100.
        return ToolSupport.Serialize(new
        {
            Compared = changed.Count,
            Flagged = biggest.Count,
            TotalNet = now.Values.Sum(v => v.Item4),
            OtherTotalNet = before.Values.Sum(v => v.Item4),
            New = now.Where(x => !before.ContainsKey(x.Key))
                .Select(x => new { x.Value.Number, x.Value.Name, x.Value.Net })
                .Take(50),
            Missing = before.Where(x => !now.ContainsKey(x.Key))
                .Select(x => new { x.Value.Number, x.Value.Name, x.Value.Net })
                .Take(50),
            Biggest = biggest.Take(Math.Clamp(top, 1, 100))
        });
    }

    [McpServerTool(Name = "explain_payslip", ReadOnly = true),
     Description("Explique un bulletin pas à pas, en français : du salaire de base au brut, aux cotisations, aux frais professionnels, à l'impôt et au net, avec le taux appliqué à chaque étape.")]
    public async Task<string> ExplainPayslip(
        [Description("Identifiant du bulletin (voir list_payslips)")] string id,
        CancellationToken cancellationToken = default)
    {
        // A missing payslip and one without a result fail with different messages, so the caller
        // can tell them apart.
        var payslip = await gateway.RunAsync(new GetPayslipQuery(ToolSupport.ParseId(id, "id")), cancellationToken)
            ?? throw new McpException("Bulletin introuvable.");

        var result = payslip.Result
            ?? throw new McpException("Ce bulletin n'est pas encore calculé : rien à expliquer.");

        // The base, gross, CNSS/AMO, professional expenses, income tax and net lines are always
        // added. The other lines appear only when their amount is nonzero.
        var steps = new List<string>
        {
            $"Jours payés : {result.PaidDays:0.##}. Salaire de base : {Money(result.BaseSalary)}."
        };

        if (result.OvertimeAmount != decimal.Zero)
            steps.Add($"Heures supplémentaires : {Money(result.OvertimeAmount)}.");

        if (result.SeniorityAmount != decimal.Zero)
            steps.Add($"Prime d'ancienneté : {Money(result.SeniorityAmount)}.");

        if (result.EarningsAmount != decimal.Zero)
            steps.Add($"Indemnités et primes : {Money(result.EarningsAmount)}.");

        steps.Add($"Salaire brut : {Money(result.GrossSalary)} ; brut imposable : {Money(result.TaxableGross)}.");
        steps.Add($"CNSS salarié : {Money(result.CnssEmployee)}{Rate("CNSS")} ; AMO salarié : {Money(result.AmoEmployee)}{Rate("AMO")}.");
        if (result.FundsEmployee != decimal.Zero)
            steps.Add($"Organismes sociaux (part salarié) : {Money(result.FundsEmployee)}.");

        steps.Add($"Frais professionnels : {Money(result.ProfessionalExpenses)}{Rate("PROFESSIONAL_EXPENSES")} ; net imposable : {Money(result.NetTaxable)}.");

        // A negative income tax is shown as a refund of the positive amount.
        steps.Add(result.IncomeTax < decimal.Zero
            ? $"Impôt sur le revenu : restitution de {Money(-result.IncomeTax)} (retenu en trop pendant l'année)."
            : $"Impôt sur le revenu : {Money(result.IncomeTax)}.");

        if (result.Css != decimal.Zero)
            steps.Add($"Contribution sociale de solidarité : {Money(result.Css)}.");

        if (result.Advance != decimal.Zero)
            steps.Add($"Avances et prêts retenus : {Money(result.Advance)}.");

        if (result.Rounding != decimal.Zero)
            steps.Add($"Arrondi : {Money(result.Rounding)}.");

        steps.Add($"Net à payer : {Money(result.NetSalary)}. Charges patronales : {Money(result.EmployerContributions)}.");

        return ToolSupport.Serialize(new
        {
            payslip.Number,
            payslip.EmployeeNumber,
            payslip.EmployeeName,
            payslip.PeriodLabel,
            payslip.Status,
            Steps = steps
        });

        // This local function captures payslip. The null-forgiving operator relies on the Result
        // check above. It reads the rate from the first result line whose code matches. A missing
        // line or a rate of zero or less adds nothing. Otherwise it formats with French culture,
        // so 6.5 becomes " (taux 6,5 %)".
        string Rate(string code)
        {
            var line = payslip.Result!.Lines.FirstOrDefault(l => l.Code == code);
            return line is { Rate: > 0 }
                ? $" (taux {line.Rate.ToString("0.##", System.Globalization.CultureInfo.GetCultureInfo("fr-FR"))} %)"
                : string.Empty;
        }
    }

    /// <summary>
    /// Formats with two decimals and French separators, then appends " DH". For example, 12345.6
    /// becomes "12 345,60 DH", where the grouping character is whatever fr-FR defines.
    /// </summary>
    internal static string Money(decimal value)
        => value.ToString("N2", System.Globalization.CultureInfo.GetCultureInfo("fr-FR")) + " DH";
}
