/*
 * These tests check payroll reporting on a freshly started host. Most tests open the year, hire
 * two employees, create the January payslips and validate them. They then read the results through
 * the payroll journal, dashboard, headcount and alert queries. The last test runs the salary
 * simulator from gross to net and back from net to gross. Every test starts its own host, so no
 * state carries over between tests.
 */
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Tests.Infrastructure;

public class ReportingTests
{
    /// <summary>Deux salariés, le bulletin de janvier 2025 calculé puis validé.</summary>
    private static async Task<(AppHost Host, ExerciceDto Exercice, PeriodDto January)> ValidatedJanuaryAsync()
    {
        // Each call starts a separate host, so the two tests that share this setup also get
        // separate data.
        var host = await AppHost.StartAsync();
        // The first period of the opened year is January. It is the only period used by the
        // reporting tests below.
        var (exercice, periods) = await host.OpenYearAsync(2025);
        await host.HireAsync("E1", 6000m);
        await host.HireAsync("E2", 4000m, lastName: "Bennani");
        // The payslips must exist before they can be listed and validated. The query on the next
        // line only returns what this command created.
        await host.Run<CreatePayslipsResultDto>(new CreatePayslipsCommand(periods[0].Id));
        // Every payslip on the first page is validated. The journal and dashboard below count only
        // validated payslips, so a payslip left at calculated would change the totals asserted
        // later.
        foreach (var payslip in (await host.Run<PayslipPageDto>(new GetPayslipsPageQuery(periods[0].Id))).Items)
            await host.Run<PayslipDto>(new ChangePayslipStatusCommand(payslip.Id, PayslipAction.Validate));
        return (host, exercice, periods[0]);
    }

    [Fact]
    public async Task The_payroll_journal_of_a_validated_month_is_balanced_on_the_company_accounts()
    {
        var (host, _, january) = await ValidatedJanuaryAsync();
        var accounts = await host.Run<IReadOnlyList<AccountingAccountDto>>(new GetAccountingAccountsQuery());
        // The account mapping is saved again with only the keys that already have an account. Net
        // pay is sent to a fixed account number. The credit on that number checked at the end
        // shows that the journal reads the saved mapping.
        await host.Run<IReadOnlyList<AccountingAccountDto>>(new SaveAccountingAccountsCommand(accounts
            .Where(a => !string.IsNullOrEmpty(a.Account))
            .ToDictionary(a => a.Key, a => a.Key == AccountKey.NetPay ? "44320000" : a.Account)));

        var journal = await host.Run<AccountingJournalDto>(new GetAccountingJournalQuery(january.Id));
        // The payslip count matches the two hires.
        Assert.Equal(2, journal.Payslips);
        Assert.True(journal.IsBalanced);
        // The debits on the gross-salary account add up to the two base salaries, 6,000 + 4,000 =
        // 10,000. This is because neither hire has an absence or any other earning.
        Assert.Equal(6000m + 4000m, journal.Lines.Where(l => l.Account == accounts.Single(a => a.Key == AccountKey.GrossSalary).Account).Sum(l => l.Debit));
        // At least one credit line must land on the remapped net-pay account.
        Assert.Contains(journal.Lines, l => l.Account == "44320000" && l.Credit > 0);
    }

    [Fact]
    public async Task The_dashboard_and_the_headcount_count_the_validated_month_and_the_staff()
    {
        var (host, exercice, _) = await ValidatedJanuaryAsync();
        var dashboard = await host.Run<PayrollDashboardDto>(new GetPayrollDashboardQuery(exercice.Id));
        // Only one month has validated payslips, so one month is compared, and both hires count as
        // active. Comparing tuples checks both values in one assertion.
        Assert.Equal((1, 2), (dashboard.ComparedMonths, dashboard.ActiveEmployees));
        // The first month's current figures are the gross of both payslips (6,000 + 4,000) and
        // their count.
        Assert.Equal((10_000m, 2), (dashboard.Months[0].Current.Gross, dashboard.Months[0].Current.Payslips));

        var headcount = await host.Run<HeadcountStatsDto>(new GetHeadcountStatsQuery(true, new DateTime(2025, 6, 1)));
        // The per-sex counts add up to the total, so every employee falls into a category.
        Assert.Equal(2, headcount.Total);
        Assert.Equal(2, headcount.BySex.Sum(s => s.Count));
    }

    [Fact]
    public async Task An_employee_paid_under_the_minimum_wage_raises_an_alert()
    {
        var host = await AppHost.StartAsync();
        await host.OpenYearAsync(2025);
        // The employee hired at 2,000 is the one expected to fall under the minimum wage. The
        // employee hired at 6,000 should raise no such alert.
        var low = await host.HireAsync("E1", 2000m);
        await host.HireAsync("E2", 6000m);
        var alerts = await host.Run<IReadOnlyList<EmployeeAlertDto>>(new GetEmployeeAlertsQuery(new DateTime(2025, 6, 1)));
        // This fails if zero or several minimum-wage alerts are returned. It then checks that the
        // only one belongs to the low-paid employee.
        var wage = Assert.Single(alerts, a => a.Kind == EmployeeAlertKind.MinimumWage);
        Assert.Equal(low.Id, wage.EmployeeId);
    }

    [Fact]
    public async Task A_simulated_gross_gives_a_net_that_simulates_back_to_the_same_gross()
    {
        var host = await AppHost.StartAsync();
        var profile = await host.DefaultProfileAsync();
        // This local function builds the query, with only the amount and its direction changing.
        // When isNet is false the amount is read as gross, and when it is true the amount is read
        // as net. Contract, frequency, profile and the other arguments stay fixed, so both calls
        // use the same rules.
        SimulateSalaryQuery Simulate(decimal amount, bool isNet) => new(new DateTime(2025, 6, 1), amount, isNet, ContractType.Permanent,
            PaymentFrequency.Monthly, "DEFAULT", profile.Id, 0, new DateTime(2024, 1, 1), [], []);

        var fromGross = await host.Run<SalarySimulationDto>(Simulate(6000m, false));
        // CNSS 4,48 % et AMO 2,26 % de 6 000.
        Assert.Equal((268.80m, 135.60m), (fromGross.Result.CnssEmployee, fromGross.Result.AmoEmployee));
        // The net from the first simulation is fed back as a net amount, so the simulator has to
        // solve for the gross that produces it.
        var fromNet = await host.Run<SalarySimulationDto>(Simulate(fromGross.Result.NetSalary, true));
        Assert.Equal(fromGross.Result.NetSalary, fromNet.Result.NetSalary);
        // The recovered base salary may differ from 6,000 by up to one unit, because solving back
        // from a rounded net can land slightly off the exact gross.
        Assert.InRange(fromNet.BaseSalary, 5999m, 6001m);
    }
}
