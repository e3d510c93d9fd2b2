using System.ComponentModel;
using System.Globalization;
using ModelContextProtocol;
using ModelContextProtocol.Server;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Application.Security;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Mcp;

/// <summary>
/// Outils qui modifient, enregistrés sauf en lecture seule. Chacun travaille en deux temps : le
/// premier appel vérifie le droit, lit l'état actuel et décrit ce qui sera fait avec un
/// <c>confirmToken</c> ; le second, avec ce jeton, exécute la commande mémorisée (voir
/// <see cref="PendingActions"/>). Le droit vérifié avant l'aperçu est celui que
/// <see cref="PermissionRules"/> donne à la commande : Payroll/Modify pour les bulletins et les
/// absences, Employees/Modify pour SaveEmployeeCommand. Valider, payer ou envoyer les bulletins
/// reste hors du contrat.
/// </summary>
[McpServerToolType]
public sealed class NovaWriteTools(NovaGateway gateway, PendingActions pending)
{
    /// <summary>
    /// A const, because attribute arguments must be compile-time constants.
    /// </summary>
    private const string TokenHelp =
        "Jeton de confirmation donné par l'aperçu : à renvoyer seulement après accord de l'utilisateur, en rappelant l'outil avec les mêmes paramètres et ce jeton";

    /// <summary>
    /// Fixed, so numbers and dates in previews do not depend on the host culture.
    /// </summary>
    private static readonly CultureInfo French = CultureInfo.GetCultureInfo("fr-FR");

    [McpServerTool(Name = "set_payslip_variables", Destructive = false)]
    [Description("Saisit les variables du mois sur le bulletin d'un salarié (jours non payés, fériés travaillés, jours ou heures travaillés, avance, heures supplémentaires à 25, 50 et 100 %), puis le recalcule. Une variable omise garde sa valeur ; 0 efface des heures supplémentaires. En deux temps : aperçu puis confirmToken.")]
    public async Task<string> SetPayslipVariables(
        [Description("Identifiant de la période (voir list_periods)")] string periodId,
        [Description("Matricule du salarié (voir search_employees)")] string employeeNumber,
        [Description("Quinzaine : 0 mensuel (défaut), 1 ou 2")] int fortnight = 0,
        [Description("Jours d'absence non payés")] decimal? unpaidDays = null,
        [Description("Jours fériés travaillés")] decimal? workedHolidays = null,
        [Description("Jours travaillés (paie à la journée)")] decimal? daysWorked = null,
        [Description("Heures travaillées (paie à l'heure)")] decimal? hoursWorked = null,
        [Description("Avance sur salaire (DH)")] decimal? advance = null,
        [Description("Heures supplémentaires à 25 %")] decimal? overtime25 = null,
        [Description("Heures supplémentaires à 50 %")] decimal? overtime50 = null,
        [Description("Heures supplémentaires à 100 %")] decimal? overtime100 = null,
        [Description(TokenHelp)] string? confirmToken = null,
        CancellationToken cancellationToken = default)
    {
        const string tool = "set_payslip_variables";
        // The confirming call returns here, before the rights check and before any parameter is
        // read. What runs is the command captured at preview time under this tool name, so values
        // sent alongside the token are ignored.
        if (!string.IsNullOrWhiteSpace(confirmToken))
            return await pending.ConfirmAsync(tool, confirmToken, cancellationToken);

        // Checked before any read, so an account without the right gets no payslip data.
        await gateway.RequireAsync(SecurityModule.Payroll, AccessRight.Modify, cancellationToken);
        var period = ToolSupport.ParseId(periodId, nameof(periodId));
        // A null matricule becomes empty. Matching below is ordinal and case-insensitive on the
        // trimmed value, and the first matching payslip of that fortnight is taken.
        var number = employeeNumber?.Trim() ?? string.Empty;
        var summary = (await gateway.RunAsync(new GetPayslipsQuery(period, fortnight), cancellationToken))
            .FirstOrDefault(p => p.EmployeeNumber.Equals(number, StringComparison.OrdinalIgnoreCase))
            ?? throw new McpException($"Aucun bulletin du matricule « {number} » pour cette période (quinzaine {fortnight}) : voir create_payslips.");
        // The summary only supplies the id. The full payslip is reread so that a locked one is
        // refused before any preview is built.
        var payslip = await EditablePayslipAsync(summary.Id, cancellationToken);

        // Avant → après de chaque variable donnée ; les heures supplémentaires d'un taux sont
        // additionnées, comme elles seront remplacées.
        var inputs = payslip.Inputs;
        var changes = new List<Change>();
        void Add(string label, decimal? after, decimal before)
        {
            // Only variables actually given become a change. The before-value is shown even when
            // it equals the new one.
            if (after is { } value)
                changes.Add(new Change(label, Number(before), Number(value)));
        }
        Add("jours non payés", unpaidDays, inputs.UnpaidDays);
        Add("fériés travaillés", workedHolidays, inputs.WorkedHolidays);
        Add("jours travaillés", daysWorked, inputs.DaysWorked);
        Add("heures travaillées", hoursWorked, inputs.HoursWorked);
        Add("avance", advance, inputs.Advance);
        // The hours of every overtime entry at that rate are summed: entries of 2 and 3.5 hours at
        // 25 show a before-value of "5,5".
        Add("heures sup. 25 %", overtime25, Overtime(inputs, 25));
        Add("heures sup. 50 %", overtime50, Overtime(inputs, 50));
        Add("heures sup. 100 %", overtime100, Overtime(inputs, 100));
        // A 0 still counts as given, so only a call with every variable null is refused.
        if (changes.Count == 0)
            throw new McpException("Aucune variable donnée : rien à modifier.");

        // Arguments follow PayslipVariableRow's positional order, not the tool's: overtime comes
        // before advance, and hoursWorked is last. Swapping two decimals here would still compile.
        // The stored matricule is used rather than the typed one, and null values are passed
        // through as given.
        var command = new ImportPayslipVariablesCommand(period,
            [new PayslipVariableRow(summary.EmployeeNumber, unpaidDays, workedHolidays, daysWorked,
                overtime25, overtime50, overtime100, advance, hoursWorked)],
            fortnight);

        return Preview(tool,
            $"Bulletin {payslip.Number} de {payslip.EmployeeName} ({payslip.PeriodLabel}) : " +
            string.Join(", ", changes.Select(c => $"{c.Item} {c.Before} → {c.After}")) +
            " ; le bulletin sera recalculé.",
            changes,
            async ct => ToolSupport.Serialize(
                await gateway.RunAsync<ImportPayslipVariablesCommand, ImportPayslipVariablesResultDto>(command, ct)));
    }

    [McpServerTool(Name = "create_payslips", Destructive = false)]
    [Description("Crée les bulletins manquants d'une période, pour tous les salariés présents ou ceux désignés ; les bulletins existants sont ignorés. En deux temps : aperçu puis confirmToken.")]
    public async Task<string> CreatePayslips(
        [Description("Identifiant de la période (voir list_periods)")] string periodId,
        [Description("Identifiants des salariés (optionnel : tous les salariés présents)")] string[]? employeeIds = null,
        [Description("Quinzaine : 0 mensuel (défaut), 1 ou 2")] int fortnight = 0,
        [Description("Reprendre les variables du bulletin précédent")] bool copyPrevious = false,
        [Description(TokenHelp)] string? confirmToken = null,
        CancellationToken cancellationToken = default)
    {
        const string tool = "create_payslips";
        if (!string.IsNullOrWhiteSpace(confirmToken))
            return await pending.ConfirmAsync(tool, confirmToken, cancellationToken);

        await gateway.RequireAsync(SecurityModule.Payroll, AccessRight.Modify, cancellationToken);
        var period = await PeriodAsync(ToolSupport.ParseId(periodId, nameof(periodId)), cancellationToken);
        // An empty array is treated like null. Duplicates are removed so that each employee is
        // counted once.
        var ids = employeeIds is { Length: > 0 }
            ? employeeIds.Select(id => ToolSupport.ParseId(id, nameof(employeeIds))).Distinct().ToList()
            : null;
        var existing = (await gateway.RunAsync(new GetPayslipsQuery(period.Id, fortnight), cancellationToken))
            .Select(p => p.EmployeeId).ToHashSet();

        int targets;
        int skipped;
        if (ids is null)
        {
            // Only Total is read, so a page of a single row is requested.
            targets = (await gateway.RunAsync(new GetEmployeesPageQuery(null, true, 0, 1, null), cancellationToken)).Total;
            // Every existing payslip of the period and fortnight counts as skipped here, whichever
            // employee it belongs to.
            skipped = existing.Count;
        }
        else
        {
            targets = ids.Count;
            // Only designated employees that already have a payslip are counted as skipped.
            skipped = ids.Count(existing.Contains);
        }

        var command = new CreatePayslipsCommand(period.Id, ids, fortnight, copyPrevious);
        return Preview(tool,
            $"Créer les bulletins manquants de {period.Label} ({Fortnight(fortnight)}) pour " +
            (ids is null ? $"{targets} salariés présents" : $"{targets} salariés désignés") +
            $" ; {skipped} existent déjà et seront ignorés" +
            (copyPrevious ? " ; les variables du bulletin précédent seront reprises." : "."),
            new { Period = period.Label, period.Status, Fortnight = fortnight, Employees = targets, ExistingPayslips = skipped, CopyPrevious = copyPrevious },
            async ct => ToolSupport.Serialize(
                await gateway.RunAsync<CreatePayslipsCommand, CreatePayslipsResultDto>(command, ct)));
    }

    [McpServerTool(Name = "calculate_payslips", Destructive = false)]
    [Description("Calcule les bulletins brouillons ou déjà calculés d'une période (tous, ou ceux désignés) ; les bulletins validés ou payés ne sont pas touchés. En deux temps : aperçu puis confirmToken.")]
    public async Task<string> CalculatePayslips(
        [Description("Identifiant de la période (voir list_periods)")] string periodId,
        [Description("Quinzaine : 0 mensuel, 1 ou 2 (optionnel : toutes)")] int? fortnight = null,
        [Description("Identifiants des bulletins (optionnel : tous ceux de la période)")] string[]? payslipIds = null,
        [Description(TokenHelp)] string? confirmToken = null,
        CancellationToken cancellationToken = default)
    {
        const string tool = "calculate_payslips";
        if (!string.IsNullOrWhiteSpace(confirmToken))
            return await pending.ConfirmAsync(tool, confirmToken, cancellationToken);

        await gateway.RequireAsync(SecurityModule.Payroll, AccessRight.Modify, cancellationToken);
        var period = await PeriodAsync(ToolSupport.ParseId(periodId, nameof(periodId)), cancellationToken);
        // Duplicated ids collapse in the set.
        var ids = payslipIds is { Length: > 0 }
            ? payslipIds.Select(id => ToolSupport.ParseId(id, nameof(payslipIds))).ToHashSet()
            : null;
        // Seuls les bulletins de la période comptent : un identifiant d'une autre période est ignoré.
        var slips = (await gateway.RunAsync(new GetPayslipsQuery(period.Id, fortnight), cancellationToken))
            .Where(p => ids is null || ids.Contains(p.Id))
            .ToList();
        // Only Draft and Calculated are counted as to be calculated. For example, 10 matching
        // payslips with 7 of those give "Calculer 7 … ; 3 validés/payés".
        var editable = slips.Count(p => p.Status is PayslipStatus.Draft or PayslipStatus.Calculated);

        var command = new CalculatePayslipsCommand(period.Id, ids?.ToList(), fortnight);
        return Preview(tool,
            $"Calculer {editable} bulletins de {period.Label} ; {slips.Count - editable} validés/payés ne seront pas touchés.",
            new { Period = period.Label, Fortnight = fortnight, ToCalculate = editable, Untouched = slips.Count - editable },
            async ct => ToolSupport.Serialize(
                await gateway.RunAsync<CalculatePayslipsCommand, CalculatePayslipsResultDto>(command, ct)));
    }

    [McpServerTool(Name = "add_absence", Destructive = false)]
    [Description("Enregistre une absence d'un salarié (congé payé, maladie, absence non payée…). Les bulletins ne sont pas recalculés : lancer calculate_payslips ensuite. En deux temps : aperçu puis confirmToken.")]
    public async Task<string> AddAbsence(
        [Description("Identifiant du salarié (voir search_employees)")] string employeeId,
        [Description("Nature : PaidLeave, UnpaidLeave, Sickness, Maternity, WorkAccident, Exceptional, Authorized, Other")] string type,
        [Description("Premier jour (yyyy-MM-dd)")] string startDate,
        [Description("Dernier jour (yyyy-MM-dd)")] string endDate,
        [Description("Demi-journée : None (défaut), Morning, Afternoon")] string halfDay = "None",
        [Description("Note (optionnel)")] string? note = null,
        [Description(TokenHelp)] string? confirmToken = null,
        CancellationToken cancellationToken = default)
    {
        const string tool = "add_absence";
        if (!string.IsNullOrWhiteSpace(confirmToken))
            return await pending.ConfirmAsync(tool, confirmToken, cancellationToken);

        await gateway.RequireAsync(SecurityModule.Payroll, AccessRight.Modify, cancellationToken);
        var command = new SaveAbsenceCommand(
            null,
            ToolSupport.ParseId(employeeId, nameof(employeeId)),
            ToolSupport.ParseEnum<AbsenceType>(type, nameof(type)),
            ToolSupport.ParseDate(startDate, nameof(startDate)),
            ToolSupport.ParseDate(endDate, nameof(endDate)),
            ToolSupport.ParseEnum<HalfDay>(halfDay, nameof(halfDay)),
            note);
        // All parsing above runs before any read, so a bad type, date or id fails without a
        // lookup. An unknown employee then fails here.
        var employee = await EmployeeAsync(command.EmployeeId, cancellationToken);
        // Le handler refusera une absence qui en chevauche une autre : l'aperçu le dit déjà.
        var overlaps = await gateway.RunAsync(
            new GetAbsencesQuery(command.EmployeeId, command.StartDate, command.EndDate), cancellationToken);

        // An overlap only adds a warning; a token is still issued.
        return Preview(tool,
            $"Absence {command.Type} du {Day(command.StartDate)} au {Day(command.EndDate)}" +
            (command.HalfDay == HalfDay.None ? "" : $" (demi-journée {command.HalfDay})") +
            $" pour {employee.Number} {employee.FullName}. Les bulletins ne seront pas recalculés." +
            (overlaps.Count > 0 ? $" Attention : {overlaps.Count} absence(s) déjà saisie(s) sur ces dates, elle sera refusée." : ""),
            new
            {
                employee.Number,
                employee.FullName,
                command.Type,
                command.StartDate,
                command.EndDate,
                command.HalfDay,
                Overlaps = overlaps.Select(a => new { a.Type, a.StartDate, a.EndDate })
            },
            async ct =>
            {
                var absence = await gateway.RunAsync<SaveAbsenceCommand, AbsenceDto>(command, ct);
                return ToolSupport.Serialize(new
                {
                    absence.Id,
                    absence.EmployeeName,
                    absence.Type,
                    absence.StartDate,
                    absence.EndDate,
                    absence.HalfDay,
                    absence.IsPaid
                });
            });
    }

    [McpServerTool(Name = "update_salary", Destructive = false)]
    [Description("Fixe un nouveau salaire de base d'un salarié à compter d'une date (une révision à la même date est remplacée). En deux temps : aperçu puis confirmToken.")]
    public async Task<string> UpdateSalary(
        [Description("Identifiant du salarié (voir search_employees)")] string employeeId,
        [Description("Nouveau salaire de base mensuel (DH)")] decimal baseSalary,
        [Description("Date d'effet (yyyy-MM-dd)")] string effectiveFrom,
        [Description("Motif (optionnel)")] string? reason = null,
        [Description(TokenHelp)] string? confirmToken = null,
        CancellationToken cancellationToken = default)
    {
        const string tool = "update_salary";
        if (!string.IsNullOrWhiteSpace(confirmToken))
            return await pending.ConfirmAsync(tool, confirmToken, cancellationToken);

        await gateway.RequireAsync(SecurityModule.Employees, AccessRight.Modify, cancellationToken);
        // Checked after the right, and zero is refused as well as negatives.
        if (baseSalary <= 0)
            throw new McpException("Le salaire doit être positif.");

        var from = ToolSupport.ParseDate(effectiveFrom, nameof(effectiveFrom));
        var employee = await EmployeeAsync(ToolSupport.ParseId(employeeId, nameof(employeeId)), cancellationToken);
        // The before-value is the latest revision effective on or before the new date, so a
        // later-dated revision does not show as current. With revisions at D1 and D3 and a new one
        // at D2, the preview shows D1's salary.
        var current = employee.Salaries.Where(s => s.EffectiveFrom <= from).OrderBy(s => s.EffectiveFrom).LastOrDefault();
        // Any revision on the same calendar day is replaced, since Date drops the time part. The
        // new one is appended unsorted with a fresh id.
        var salaries = employee.Salaries
            .Where(s => s.EffectiveFrom.Date != from.Date)
            .Append(new SalaryRevision(Guid.NewGuid(), from, baseSalary, reason))
            .ToList();
        // Built from the employee as read at preview, Etag included. Confirming later saves this
        // snapshot, not a fresh read.
        var command = EmployeeCommand.From(employee) with { Salaries = salaries };

        return Preview(tool,
            $"Salaire de base de {employee.Number} {employee.FullName} : " +
            $"{(current is null ? "aucun" : NovaReportTools.Money(current.BaseSalary))} → {NovaReportTools.Money(baseSalary)} à compter du {Day(from)}" +
            (string.IsNullOrWhiteSpace(reason) ? "." : $" (motif : {reason.Trim()})."),
            new { employee.Number, employee.FullName, Before = current?.BaseSalary, After = baseSalary, EffectiveFrom = from },
            async ct =>
            {
                var saved = await gateway.RunAsync<SaveEmployeeCommand, EmployeeDto>(command, ct);
                return ToolSupport.Serialize(new
                {
                    saved.Number,
                    saved.FullName,
                    Salaries = saved.Salaries.Select(s => new { s.EffectiveFrom, s.BaseSalary, s.Reason })
                });
            });
    }

    [McpServerTool(Name = "tag_employees", Destructive = false)]
    [Description("Ajoute une étiquette à des salariés, ou la retire (remove). Une étiquette sert ensuite de filtre dans search_employees, list_payslips et le journal comptable. En deux temps : aperçu puis confirmToken.")]
    public async Task<string> TagEmployees(
        [Description("Identifiants des salariés (voir search_employees)")] string[] employeeIds,
        [Description("Étiquette (30 caractères au plus, sans virgule, guillemet ni barre oblique inverse)")] string tag,
        [Description("Retirer l'étiquette au lieu de l'ajouter")] bool remove = false,
        [Description(TokenHelp)] string? confirmToken = null,
        CancellationToken cancellationToken = default)
    {
        const string tool = "tag_employees";
        if (!string.IsNullOrWhiteSpace(confirmToken))
            return await pending.ConfirmAsync(tool, confirmToken, cancellationToken);

        await gateway.RequireAsync(SecurityModule.Employees, AccessRight.Modify, cancellationToken);
        // A null tag stays null after the ?. and is caught with the empty case. The label is kept
        // as typed, only trimmed.
        var label = tag?.Trim();
        if (string.IsNullOrEmpty(label))
            throw new McpException("tag est obligatoire.");
        if (employeeIds is not { Length: > 0 })
            throw new McpException("employeeIds est obligatoire.");

        var employees = new List<EmployeeDto>();
        // Ids are deduplicated, and one unknown employee fails the whole preview.
        foreach (var id in employeeIds.Select(id => ToolSupport.ParseId(id, nameof(employeeIds))).Distinct())
            employees.Add(await EmployeeAsync(id, cancellationToken));

        // Les salariés qui portent déjà (ou pas) l'étiquette ne sont pas réenregistrés.
        var commands = new List<(string Number, SaveEmployeeCommand Command)>();
        foreach (var employee in employees)
        {
            var tags = employee.Tags ?? [];
            var has = tags.Contains(label, StringComparer.CurrentCultureIgnoreCase);
            // Skips employees already in the target state, meaning adding when the tag is present
            // or removing when it is absent. With remove=false and has=true, has == !remove holds,
            // so nothing is saved for that employee.
            if (has == !remove)
                continue;
            var updated = remove
                ? tags.Where(t => !t.Equals(label, StringComparison.CurrentCultureIgnoreCase)).ToList()
                : [.. tags, label];
            commands.Add((employee.Number, EmployeeCommand.From(employee) with { Tags = updated }));
        }

        var known = await gateway.RunAsync(new GetEmployeeTagsQuery(), cancellationToken);
        // Only an added tag can be new, and it is compared with every tag already known.
        var isNew = !remove && !known.Contains(label, StringComparer.CurrentCultureIgnoreCase);
        var changed = commands.Select(c => c.Number).ToList();

        return Preview(tool,
            $"{(remove ? "Retirer" : "Ajouter")} l'étiquette « {label} » {(remove ? "de" : "à")} {changed.Count} salarié(s)" +
            (changed.Count > 0 ? " : " + string.Join(", ", changed) : "") +
            (changed.Count < employees.Count ? $" ; {employees.Count - changed.Count} inchangé(s)" : "") +
            (isNew ? " ; nouvelle étiquette." : "."),
            new
            {
                Tag = label,
                Remove = remove,
                NewTag = isNew,
                Employees = employees.Select(e => new { e.Number, e.FullName, e.Tags, Changed = changed.Contains(e.Number) })
            },
            async ct =>
            {
                // Un salarié en échec (modifié entre-temps, étiquette refusée) n'arrête pas le lot.
                var updated = 0;
                // Only McpException is caught. RunAsync turns domain, access and authentication
                // errors into it, so those count as per-employee failures. Any other exception
                // stops the loop, and earlier saves are kept.
                var failures = new List<string>();
                foreach (var (number, command) in commands)
                {
                    try
                    {
                        await gateway.RunAsync<SaveEmployeeCommand, EmployeeDto>(command, ct);
                        updated++;
                    }
                    catch (McpException ex)
                    {
                        failures.Add($"{number} : {ex.Message}");
                    }
                }
                return ToolSupport.Serialize(new { Updated = updated, Failures = failures });
            });
    }

    [McpServerTool(Name = "add_payslip_earning", Destructive = false)]
    [Description("Ajoute une prime, indemnité ou avantage du catalogue (voir list_earnings) sur un bulletin, ou en remplace le montant, puis recalcule le bulletin. Sans montant : le montant par défaut de la prime ; une prime en % du salaire de base est calculée. En deux temps : aperçu puis confirmToken.")]
    public async Task<string> AddPayslipEarning(
        [Description("Identifiant du bulletin (voir list_payslips)")] string payslipId,
        [Description("Identifiant de la prime (voir list_earnings)")] string earningId,
        [Description("Montant (DH, optionnel)")] decimal? amount = null,
        [Description(TokenHelp)] string? confirmToken = null,
        CancellationToken cancellationToken = default)
    {
        const string tool = "add_payslip_earning";
        if (!string.IsNullOrWhiteSpace(confirmToken))
            return await pending.ConfirmAsync(tool, confirmToken, cancellationToken);

        await gateway.RequireAsync(SecurityModule.Payroll, AccessRight.Modify, cancellationToken);
        var payslip = await EditablePayslipAsync(ToolSupport.ParseId(payslipId, nameof(payslipId)), cancellationToken);
        var id = ToolSupport.ParseId(earningId, nameof(earningId));
        var earning = (await gateway.RunAsync(new GetEarningsQuery(ActiveOnly: true), cancellationToken))
            .FirstOrDefault(e => e.Id == id)
            ?? throw new McpException("Prime introuvable ou inactive : voir list_earnings.");

        // Une prime en % du salaire de base est gardée avec 0 : seul le taux compte.
        var value = earning.PercentOfBase is null ? amount ?? earning.DefaultAmount : 0m;
        var before = payslip.Inputs.Earnings.FirstOrDefault(e => e.EarningId == id);
        // Any entry for the same earning is dropped before the new one is appended. A payslip
        // therefore carries at most one entry per earning id, and a second call replaces rather
        // than adds.
        var inputs = payslip.Inputs with
        {
            Earnings = [.. payslip.Inputs.Earnings.Where(e => e.EarningId != id), new EarningEntry(id, value)]
        };

        var what = earning.PercentOfBase is { } percent
            ? $"{Number(percent)} % du salaire de base"
            : NovaReportTools.Money(value);
        return Preview(tool,
            $"Bulletin {payslip.Number} de {payslip.EmployeeName} ({payslip.PeriodLabel}) : « {earning.Label} » " +
            (before is null ? $"ajoutée ({what})" : $"{NovaReportTools.Money(before.Amount)} → {what}") +
            " ; le bulletin sera recalculé.",
            new { payslip.Number, payslip.EmployeeName, earning.Code, earning.Label, Before = before?.Amount, After = value, earning.PercentOfBase },
            SavePayslip(new SavePayslipCommand(payslip.Id, inputs, payslip.Etag)));
    }

    [McpServerTool(Name = "add_payslip_fund", Destructive = false)]
    [Description("Ajoute un organisme social du catalogue (voir list_funds) sur un bulletin, ou en remplace les montants, puis recalcule le bulletin. Les montants ne servent que pour un organisme sans taux ni montant fixe. En deux temps : aperçu puis confirmToken.")]
    public async Task<string> AddPayslipFund(
        [Description("Identifiant du bulletin (voir list_payslips)")] string payslipId,
        [Description("Identifiant de l'organisme (voir list_funds)")] string fundId,
        [Description("Part salarié (DH, optionnel)")] decimal? employeeAmount = null,
        [Description("Part employeur (DH, optionnel)")] decimal? employerAmount = null,
        [Description(TokenHelp)] string? confirmToken = null,
        CancellationToken cancellationToken = default)
    {
        const string tool = "add_payslip_fund";
        if (!string.IsNullOrWhiteSpace(confirmToken))
            return await pending.ConfirmAsync(tool, confirmToken, cancellationToken);

        await gateway.RequireAsync(SecurityModule.Payroll, AccessRight.Modify, cancellationToken);
        var payslip = await EditablePayslipAsync(ToolSupport.ParseId(payslipId, nameof(payslipId)), cancellationToken);
        var id = ToolSupport.ParseId(fundId, nameof(fundId));
        var fund = (await gateway.RunAsync(new GetFundsQuery(ActiveOnly: true), cancellationToken))
            .FirstOrDefault(f => f.Id == id)
            ?? throw new McpException("Organisme introuvable ou inactif : voir list_funds.");

        var before = payslip.Inputs.Funds.FirstOrDefault(f => f.FundId == id);
        // Each share falls back on its own: the given value, else the previous entry's, else 0.
        // With a previous entry of (100, 200) and only employeeAmount 150, the entry becomes (150,
        // 200).
        var entry = new FundEntry(id, employeeAmount ?? before?.EmployeeAmount ?? 0m, employerAmount ?? before?.EmployerAmount ?? 0m);
        var inputs = payslip.Inputs with
        {
            Funds = [.. payslip.Inputs.Funds.Where(f => f.FundId != id), entry]
        };

        return Preview(tool,
            $"Bulletin {payslip.Number} de {payslip.EmployeeName} ({payslip.PeriodLabel}) : organisme « {fund.Label} » " +
            (before is null ? "ajouté" : "mis à jour") +
            $" (salarié {NovaReportTools.Money(entry.EmployeeAmount)}, employeur {NovaReportTools.Money(entry.EmployerAmount)} saisis" +
            (fund.EmployeeRate > 0 || fund.EmployeeAmount > 0 || fund.EmployerRate > 0 || fund.EmployerAmount > 0
                ? " ; les taux et montants de l'organisme priment" : "") +
            ") ; le bulletin sera recalculé.",
            new { payslip.Number, payslip.EmployeeName, fund.Code, fund.Label, Before = before, After = entry },
            SavePayslip(new SavePayslipCommand(payslip.Id, inputs, payslip.Etag)));
    }

    /// <summary>Mémorise l'action et rend l'aperçu avec son jeton.</summary>
    private string Preview(string tool, string text, object changes, Func<CancellationToken, Task<string>> apply)
    {
        // apply is handed to PendingActions without being run. The token returned is the one the
        // caller must send back.
        var token = pending.Add(tool, apply);
        return ToolSupport.Serialize(new
        {
            Preview = text,
            Changes = changes,
            ConfirmToken = token,
            ExpiresInMinutes = 5
        });
    }

    /// <summary>Enregistre les saisies d'un bulletin (recalculé par le handler) et en rend les totaux.</summary>
    private Func<CancellationToken, Task<string>> SavePayslip(SavePayslipCommand command)
        => async ct =>
        {
            var saved = await gateway.RunAsync<SavePayslipCommand, PayslipDto>(command, ct);
            // Result may be null, in which case gross and net are serialized as null.
            return ToolSupport.Serialize(new
            {
                saved.Number,
                saved.Status,
                saved.Result?.GrossSalary,
                saved.Result?.NetSalary
            });
        };

    private async Task<PayslipDto> EditablePayslipAsync(Guid id, CancellationToken cancellationToken)
    {
        var payslip = await gateway.RunAsync(new GetPayslipQuery(id), cancellationToken)
            ?? throw new McpException("Bulletin introuvable.");
        if (!payslip.IsEditable)
            throw new McpException($"Le bulletin {payslip.Number} est {payslip.Status} : il n'est plus modifiable.");
        return payslip;
    }

    private async Task<EmployeeDto> EmployeeAsync(Guid id, CancellationToken cancellationToken)
        => await gateway.RunAsync(new GetEmployeeQuery(id), cancellationToken)
           ?? throw new McpException("Salarié introuvable.");

    /// <summary>La période, cherchée dans l'exercice courant puis dans les autres.</summary>
    private async Task<PeriodDto> PeriodAsync(Guid id, CancellationToken cancellationToken)
    {
        // The parameterless query is tried first, then every exercice is searched in turn and the
        // first match wins. A missing id costs one query per exercice.
        var found = (await gateway.RunAsync(new GetPeriodsQuery(), cancellationToken)).FirstOrDefault(p => p.Id == id);
        if (found is not null)
            return found;
        foreach (var exercice in await gateway.RunAsync(new GetExercicesQuery(), cancellationToken))
        {
            found = (await gateway.RunAsync(new GetPeriodsQuery(exercice.Id), cancellationToken)).FirstOrDefault(p => p.Id == id);
            if (found is not null)
                return found;
        }
        throw new McpException("Période introuvable : voir list_periods.");
    }

    /// <summary>
    /// Decimal equality ignores scale, so an entry stored at 25.00 matches rate 25.
    /// </summary>
    private static decimal Overtime(PayslipInputs inputs, decimal rate)
        => inputs.Overtime.Where(o => o.Rate == rate).Sum(o => o.Hours);

    /// <summary>
    /// At most two decimals, with a comma: 8 gives "8", 2.5 gives "2,5", 1.333 gives "1,33".
    /// </summary>
    private static string Number(decimal value) => value.ToString("0.##", French);

    /// <summary>
    /// The '/' in the pattern is the culture's date separator, which is '/' for fr-FR.
    /// </summary>
    private static string Day(DateTime value) => value.ToString("dd/MM/yyyy", French);

    private static string Fortnight(int fortnight) => fortnight == 0 ? "mensuel" : $"quinzaine {fortnight}";

    private sealed record Change(string Item, string Before, string After);

    /// <summary>
    /// La commande d'enregistrement complète d'un salarié tel qu'il a été lu ; les sections
    /// facultatives restent nulles (inchangées).
    /// </summary>
    private static class EmployeeCommand
    {
        /// <summary>
        /// Arguments are positional and must follow SaveEmployeeCommand's order. Tags is not
        /// passed, so it keeps the record's default unless a `with` sets it, as tag_employees does.
        /// </summary>
        public static SaveEmployeeCommand From(EmployeeDto e) => new(
            e.Id, e.Number, e.FirstName, e.LastName, e.BirthDate, e.Sex, e.Nationality, e.NationalId,
            e.CnssNumber, e.PprNumber, e.TaxId, e.ResidencePermit, e.Address, e.Phone, e.Email,
            e.Department, e.JobTitle, e.BankAccount, e.HireDate, e.Situation,
            e.Contracts, e.Salaries, e.Families,
            Etag: e.Etag,
            PaymentMethod: e.PaymentMethod);
    }
}
