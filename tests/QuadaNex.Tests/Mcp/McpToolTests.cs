/*
 * These tests exercise the MCP tool classes in-process, on a prepared world with two employees,
 * January payslips, a fund and an admin session. Read and report tools are checked on JSON
 * content, including the figures they compute and the fields they must hide. Each write tool runs
 * through TwoStepsAsync. In that helper, a first call without a token only previews and returns a
 * token, a second call with that token applies the change, and reusing the token is refused. The
 * last tests build separate service providers with other credentials or company codes to check
 * that access rights and company selection are enforced.
 */
using System.Globalization;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using ModelContextProtocol;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Application.Security;
using QuadaNex.Mcp;
using static QuadaNex.Tests.Mcp.McpWorld;

namespace QuadaNex.Tests.Mcp;

/// <summary>Chaque famille d'outils par le câblage du serveur, sur la base en mémoire.</summary>
public class McpToolTests
{
    /// <summary>
    /// This formats a value the way explanation steps print it, with French grouping, a comma
    /// decimal and the DH suffix. For example, 276.75 becomes "276,75 DH".
    /// </summary>
    private static string Money(decimal value) => value.ToString("N2", CultureInfo.GetCultureInfo("fr-FR")) + " DH";

    [Fact]
    public async Task Employee_tools_find_employees_and_never_show_identity_numbers()
    {
        var world = await CreateAsync();

        // The search term matches exactly one employee, whose number is M002.
        var found = Json(await world.Read.SearchEmployees("alaoui"));
        Assert.Equal(1, found.GetProperty("total").GetInt32());
        Assert.Equal("M002", found.GetProperty("items")[0].GetProperty("number").GetString());

        // The raw text is kept as well as the parsed JSON, so the check below can also find hidden
        // values nested anywhere in the output.
        var text = await world.Read.GetEmployee(world.Bennani.ToString());
        var employee = Json(text);
        Assert.Equal("BENNANI", employee.GetProperty("lastName").GetString());
        Assert.Equal(8000m, employee.GetProperty("baseSalary").GetDecimal());
        Assert.Equal("Permanent", employee.GetProperty("contract").GetProperty("type").GetString());
        // CIN BK001789, CNSS 110014455, RIB 181810211112345678901234 : ni la valeur ni le champ.
        foreach (var hidden in new[] { "BK001789", "110014455", "181810211112345678901234", "nationalId", "cnssNumber", "bankAccount" })
            Assert.DoesNotContain(hidden, text);
    }

    [Fact]
    public async Task Payroll_tools_list_periods_summarize_list_and_explain_payslips()
    {
        var world = await CreateAsync();

        var periods = Json(await world.Read.ListPeriods());
        // The exercice has twelve monthly periods, and the first one returned is January.
        Assert.Equal(12, periods.GetArrayLength());
        Assert.Equal(world.January, periods[0].GetProperty("id").GetGuid());

        // Deux bulletins calculés en janvier, sans absence ni ancienneté (moins de deux ans) : brut 8 000 + 5 500.
        // IR de M001 : 8 000 − CNSS 268,80 (4,48 % du plafond 6 000) − AMO 180,80 (2,26 %) − frais professionnels
        // 2 000 (25 %, brut annuel au-delà de 78 000) = 5 550,40 net imposable ; 20 % − 833,33 = 276,75.
        // M002 : 5 500 − 246,40 − 124,30 − 1 925 (35 %) = 3 204,30, sous 3 333,33 : pas d'IR.
        var summary = Json(await world.Read.GetPeriodSummary(world.January.ToString()));
        Assert.Equal(2, summary.GetProperty("total").GetInt32());
        Assert.Equal(2, summary.GetProperty("calculated").GetInt32());
        Assert.Equal(13500m, summary.GetProperty("gross").GetDecimal());
        Assert.Equal(276.75m, summary.GetProperty("incomeTax").GetDecimal());

        // The text filter narrows the January page to the single payslip of M001.
        var page = Json(await world.Read.ListPayslips(world.January.ToString(), text: "M001"));
        Assert.Equal(1, page.GetProperty("total").GetInt32());
        var payslip = page.GetProperty("items")[0];
        Assert.Equal("Calculated", payslip.GetProperty("status").GetString());

        // The explanation is a list of sentences. One step must contain the base salary, and one
        // step must equal the exact income-tax sentence built with Money.
        var steps = Json(await world.Report.ExplainPayslip(payslip.GetProperty("id").GetString()!)).GetProperty("steps")
            .EnumerateArray().Select(s => s.GetString()!).ToList();
        Assert.Contains(steps, s => s.Contains("Salaire de base : " + Money(8000m)));
        Assert.Contains("Impôt sur le revenu : " + Money(276.75m) + ".", steps);
    }

    [Fact]
    public async Task Simulate_salary_goes_from_base_to_contributions_and_tax()
    {
        var world = await CreateAsync();

        // Mêmes règles que M001 ci-dessus, pour un mois complet de 8 000.
        var simulation = Json(await world.Read.SimulateSalary(8000m, date: "2026-01-15"));
        Assert.Equal(8000m, simulation.GetProperty("grossSalary").GetDecimal());
        Assert.Equal(268.80m, simulation.GetProperty("cnssEmployee").GetDecimal());
        Assert.Equal(180.80m, simulation.GetProperty("amoEmployee").GetDecimal());
        Assert.Equal(276.75m, simulation.GetProperty("incomeTax").GetDecimal());
    }

    [Fact]
    public async Task Declaration_checks_report_what_is_missing()
    {
        var world = await CreateAsync();

        // Aucun salarié affilié à la CIMR : la déclaration est refusée.
        var cimr = Json(await world.Report.CheckDeclarations("Cimr", year: 2026, quarter: 1));
        Assert.False(cimr.GetProperty("valid").GetBoolean());
        Assert.Contains(cimr.GetProperty("errors").EnumerateArray(), e => e.GetProperty("name").GetString() == "Affiliés");

        // L'état 9421 ne compte que les bulletins validés : aucun ici.
        var exercice = Json(await world.Read.ListExercices())[0].GetProperty("id").GetString();
        var ir = Json(await world.Report.CheckDeclarations("9421", exerciceId: exercice));
        Assert.Equal("IncomeTax9421", ir.GetProperty("kind").GetString());
        // The declaration kind is echoed as IncomeTax9421, and zero permanent employees are
        // counted because no payslip is validated.
        Assert.Equal(0, ir.GetProperty("permanent").GetInt32());
    }

    [Fact]
    public async Task Compare_periods_names_the_new_and_missing_employees()
    {
        var world = await CreateAsync();

        // Février n'a que M001 : M002 manque par rapport à janvier, M001 est comparé.
        var comparison = Json(await world.Report.ComparePeriods(world.February.ToString(), world.January.ToString()));
        Assert.Equal(1, comparison.GetProperty("compared").GetInt32());
        var missing = Assert.Single(comparison.GetProperty("missing").EnumerateArray());
        Assert.Equal("M002", missing.GetProperty("number").GetString());
        Assert.Equal("ALAOUI Youssef", missing.GetProperty("name").GetString());
        // The missing employee's net is taken from the reference period, where it is positive.
        Assert.True(missing.GetProperty("net").GetDecimal() > 0);
        Assert.Empty(comparison.GetProperty("new").EnumerateArray());
    }

    /// <summary>
    /// L'aperçu ne change rien et donne un jeton ; le jeton applique l'action ; réutilisé, il est refusé.
    /// </summary>
    private static async Task<JsonElement> TwoStepsAsync(Func<string?, Task<string>> tool, Func<Task<string>> state)
    {
        // State is compared as a string snapshot, so any change in the serialized text counts as a
        // modification.
        var before = await state();
        // A null token asks for a preview only. The preview text must not be blank, and the state
        // must stay unchanged.
        var preview = Json(await tool(null));
        Assert.False(string.IsNullOrWhiteSpace(preview.GetProperty("preview").GetString()));
        Assert.Equal(before, await state());

        var token = preview.GetProperty("confirmToken").GetString();
        // The token from the preview makes the same tool apply the action. The snapshot must
        // differ afterwards.
        var result = Json(await tool(token));
        Assert.NotEqual(before, await state());

        // A token works only once. The second use is refused with a message covering unknown, used
        // and expired tokens alike.
        var reused = await Assert.ThrowsAsync<McpException>(() => tool(token));
        Assert.Contains("inconnu, déjà utilisé ou expiré", reused.Message);
        return result;
    }

    private static async Task<string> InputsAsync(McpWorld world, Guid period, string number)
    {
        // Single fails if the period has no payslip for that employee number, or more than one.
        // The payslip is read through the read tool so the test sees what an MCP client sees.
        var id = (await world.Gateway.RunAsync(new GetPayslipsQuery(period), default)).Single(p => p.EmployeeNumber == number).Id;
        return Json(await world.Read.GetPayslip(id.ToString())).GetProperty("inputs").GetRawText();
    }

    [Fact]
    public async Task Set_payslip_variables_in_two_steps()
    {
        var world = await CreateAsync();

        // The same call serves both steps. Only the token changes between the preview and the
        // application.
        var result = await TwoStepsAsync(
            token => world.Write.SetPayslipVariables(world.January.ToString(), "M001", advance: 500m, overtime25: 4m, confirmToken: token),
            () => InputsAsync(world, world.January, "M001"));

        Assert.Equal(1, result.GetProperty("updated").GetInt32());
        var inputs = Json(await InputsAsync(world, world.January, "M001"));
        Assert.Equal(500m, inputs.GetProperty("advance").GetDecimal());
        var overtime = Assert.Single(inputs.GetProperty("overtime").EnumerateArray());
        // An overtime entry of 25 is stored as a rate of 25 with 4 hours.
        Assert.Equal(25m, overtime.GetProperty("rate").GetDecimal());
        Assert.Equal(4m, overtime.GetProperty("hours").GetDecimal());
    }

    [Fact]
    public async Task Create_payslips_in_two_steps_and_a_token_serves_only_its_tool()
    {
        var world = await CreateAsync();

        // The state is the payslip count for March, which grows once the creation applies.
        var result = await TwoStepsAsync(
            token => world.Write.CreatePayslips(world.March.ToString(), confirmToken: token),
            async () => Json(await world.Read.ListPayslips(world.March.ToString())).GetProperty("total").GetRawText());

        // Two payslips are created, one for each employee.
        Assert.Equal(2, result.GetProperty("created").GetInt32());

        // This token comes from a create_payslips preview on February. It is then presented to
        // calculate_payslips.
        var preview = Json(await world.Write.CreatePayslips(world.February.ToString()));
        var foreign = await Assert.ThrowsAsync<McpException>(() =>
            world.Write.CalculatePayslips(world.February.ToString(), confirmToken: preview.GetProperty("confirmToken").GetString()));
        // A token is bound to the tool that issued it. The refusal names the tool the token
        // belongs to.
        Assert.Contains("create_payslips", foreign.Message);
    }

    [Fact]
    public async Task Calculate_payslips_in_two_steps()
    {
        var world = await CreateAsync();
        // M002 passe à 6 000 dès janvier : son bulletin calculé garde 5 500 jusqu'au recalcul.
        var employee = await world.Gateway.RunAsync(new GetEmployeeQuery(world.Alaoui), default);
        // The employee is saved again with every field copied unchanged, except the first salary
        // record, which gets a base of 6,000. The existing January payslip keeps its calculated
        // figures until it is recalculated.
        await world.Gateway.RunAsync<SaveEmployeeCommand, EmployeeDto>(new(
            employee.Id, employee.Number, employee.FirstName, employee.LastName, employee.BirthDate, employee.Sex,
            employee.Nationality, employee.NationalId, employee.CnssNumber, employee.PprNumber, employee.TaxId,
            employee.ResidencePermit, employee.Address, employee.Phone, employee.Email, employee.Department,
            employee.JobTitle, employee.BankAccount, employee.HireDate, employee.Situation, employee.Contracts,
            [employee.Salaries[0] with { BaseSalary = 6000m }], employee.Families), default);

        var result = await TwoStepsAsync(
            token => world.Write.CalculatePayslips(world.January.ToString(), confirmToken: token),
            async () => Json(await world.Read.GetPeriodSummary(world.January.ToString())).GetProperty("gross").GetRawText());

        Assert.Equal(2, result.GetProperty("calculated").GetInt32());
        // After recalculation the January gross is 8,000 + 6,000 = 14,000, up from 13,500.
        Assert.Equal(14000m, Json(await world.Read.GetPeriodSummary(world.January.ToString())).GetProperty("gross").GetDecimal());
    }

    [Fact]
    public async Task Add_absence_in_two_steps()
    {
        var world = await CreateAsync();

        // The state is the employee's absence count. Recording the sickness absence increases it
        // by one.
        var result = await TwoStepsAsync(
            token => world.Write.AddAbsence(world.Bennani.ToString(), "Sickness", "2026-02-10", "2026-02-12", confirmToken: token),
            async () => (await world.Gateway.RunAsync(new GetAbsencesQuery(world.Bennani), default)).Count.ToString());

        Assert.Equal("BENNANI Salma", result.GetProperty("employeeName").GetString());
        Assert.Equal("Sickness", result.GetProperty("type").GetString());
    }

    [Fact]
    public async Task Update_salary_in_two_steps()
    {
        var world = await CreateAsync();

        // The salary history is serialized in full, so adding a record changes the snapshot.
        var result = await TwoStepsAsync(
            token => world.Write.UpdateSalary(world.Alaoui.ToString(), 6000m, "2026-03-01", "Augmentation", confirmToken: token),
            async () => JsonSerializer.Serialize((await world.Gateway.RunAsync(new GetEmployeeQuery(world.Alaoui), default)).Salaries));

        var salaries = result.GetProperty("salaries").EnumerateArray().ToList();
        // The history keeps the old 5,500 record first and appends the new 6,000 record, which
        // takes effect from the requested date.
        Assert.Equal(new[] { 5500m, 6000m }, salaries.Select(s => s.GetProperty("baseSalary").GetDecimal()));
        Assert.Equal(new DateTime(2026, 3, 1), salaries[1].GetProperty("effectiveFrom").GetDateTime());
    }

    [Fact]
    public async Task Tag_employees_in_two_steps()
    {
        var world = await CreateAsync();

        // Both employees are tagged in one action. The snapshot is the number of employees found
        // under that tag.
        var result = await TwoStepsAsync(
            token => world.Write.TagEmployees([world.Bennani.ToString(), world.Alaoui.ToString()], "Équipe A", confirmToken: token),
            async () => Json(await world.Read.SearchEmployees(tag: "Équipe A")).GetProperty("total").GetRawText());

        Assert.Equal(2, result.GetProperty("updated").GetInt32());
        Assert.Equal(2, Json(await world.Read.SearchEmployees(tag: "Équipe A")).GetProperty("total").GetInt32());
    }

    [Fact]
    public async Task Add_payslip_earning_and_fund_in_two_steps()
    {
        var world = await CreateAsync();
        var payslip = (await world.Gateway.RunAsync(new GetPayslipsQuery(world.January), default)).Single(p => p.EmployeeNumber == "M002").Id.ToString();
        // The first earning with no percentage of base is chosen, so the amount of 300 passed
        // below is stored as given rather than derived from the salary.
        var earning = Json(await world.Read.ListEarnings()).EnumerateArray()
            .First(e => e.GetProperty("percentOfBase").ValueKind == JsonValueKind.Null).GetProperty("id").GetString()!;

        await TwoStepsAsync(
            token => world.Write.AddPayslipEarning(payslip, earning, 300m, token),
            () => InputsAsync(world, world.January, "M002"));
        var entry = Assert.Single(Json(await InputsAsync(world, world.January, "M002")).GetProperty("earnings").EnumerateArray());
        Assert.Equal(300m, entry.GetProperty("amount").GetDecimal());

        // Un organisme sans taux ni montant fixe prend les montants saisis : le net perd la part salarié.
        var net = Json(await world.Read.GetPayslip(payslip)).GetProperty("result").GetProperty("netSalary").GetDecimal();
        // The fund receives an employee share of 100 and an employer share of 150. The new net
        // must be exactly 100 lower, while the employer share does not reduce the net.
        var result = await TwoStepsAsync(
            token => world.Write.AddPayslipFund(payslip, world.FundId.ToString(), 100m, 150m, token),
            () => InputsAsync(world, world.January, "M002"));
        var fund = Assert.Single(Json(await InputsAsync(world, world.January, "M002")).GetProperty("funds").EnumerateArray());
        Assert.Equal(150m, fund.GetProperty("employerAmount").GetDecimal());
        Assert.Equal(net - 100m, result.GetProperty("netSalary").GetDecimal());
    }

    [Fact]
    public async Task A_missing_right_is_refused_with_the_right_named()
    {
        var world = await CreateAsync();
        await world.Read.ListPeriods();     // la passerelle ouvre la session admin
        using (var scope = world.Services.CreateScope())
        {
            // This scope creates a "clerk" account that can only read the payroll module of the
            // world's company.
            await scope.ServiceProvider.GetRequiredService<IAccountService>().SaveAsync(new SaveAccountRequest(
                null, "clerk", false, true,
                [new CompanyAccess(world.CompanyId, [new ModuleAccess(SecurityModule.Payroll, AccessRight.Read)])]));
        }

        // The empty company code leaves the company unspecified. The clerk has access to a single
        // company, so the session can still open.
        using var clerk = Build(world.Database, "clerk", "123456", "");
        var gateway = clerk.GetRequiredService<NovaGateway>();
        // Un seul dossier accessible : pas besoin de Mcp:Company ; la lecture de la paie est permise.
        Assert.Equal(12, Json(await new NovaReadTools(gateway).ListPeriods()).GetArrayLength());

        // Calculating payslips needs a right the clerk lacks. The refusal names both the missing
        // right and the module.
        var refused = await Assert.ThrowsAsync<McpException>(() =>
            new NovaWriteTools(gateway, clerk.GetRequiredService<PendingActions>()).CalculatePayslips(world.January.ToString()));
        Assert.Contains("« Modify »", refused.Message);
        Assert.Contains("Payroll", refused.Message);
    }

    [Fact]
    public async Task An_unknown_company_is_refused()
    {
        var world = await CreateAsync();
        // The admin credentials are valid, but the company code names no known company. The
        // failure comes from the company lookup, not from the login.
        using var services = Build(world.Database, "admin", "123456", "XYZ");

        var refused = await Assert.ThrowsAsync<McpException>(() => new NovaReadTools(services.GetRequiredService<NovaGateway>()).ListPeriods());
        Assert.Contains("« XYZ » introuvable", refused.Message);
    }
}
