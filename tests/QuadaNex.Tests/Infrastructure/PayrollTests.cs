/*
 * Runs payroll on one company. The first test creates and calculates payslips for a period, then
 * saves inputs, validates and pays, and checks the statement and page summary that follow. The
 * other tests check four more cases: a mismatched etag is refused; validated months and paid leave
 * make the leave balance; a loan instalment is deducted and counted as repaid on validation; and a
 * home loan gets an amortisation schedule. Each test starts from a fresh host, usually with the
 * year opened and one employee hired.
 */
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Tests.Infrastructure;

public class PayrollTests
{
    [Fact]
    public async Task A_period_is_paid_from_creation_to_payment_with_its_statement_and_summary()
    {
        var host = await AppHost.StartAsync();
        var (_, periods) = await host.OpenYearAsync(2025);
        var january = periods[0];
        var karim = await host.HireAsync("E1", 6000m);
        await host.HireAsync("E2", 4000m, lastName: "Bennani");

        // Two hired employees give two payslips.
        Assert.Equal(2, (await host.Run<CreatePayslipsResultDto>(new CreatePayslipsCommand(january.Id))).Created);
        // Un second bulletin pour le même salarié, la même période et la même quinzaine n'est pas créé.
        var again = await host.Run<CreatePayslipsResultDto>(new CreatePayslipsCommand(january.Id));
        // Rerunning the creation for the same period skips both existing payslips.
        Assert.Equal((0, 2), (again.Created, again.Skipped));

        var page = await host.Run<PayslipPageDto>(new GetPayslipsPageQuery(january.Id));
        var first = page.Items.Single(p => p.EmployeeId == karim.Id);
        var payslip = await host.Run<PayslipDto>(new GetPayslipQuery(first.Id));
        // CNSS 0,33 + 3,96 + 0,19 = 4,48 % et AMO 2,26 % de 6 000.
        Assert.Equal(268.80m, payslip.Result.CnssEmployee);
        Assert.Equal(135.60m, payslip.Result.AmoEmployee);

        var withAdvance = await host.Run<PayslipDto>(new SavePayslipCommand(payslip.Id, payslip.Inputs with { Advance = 500m }));
        // The advance is stored in the inputs and lowers the net pay by exactly its amount.
        Assert.Equal(payslip.Result.NetSalary - 500m, withAdvance.Result.NetSalary);
        // Recalculating from the stored inputs gives the same net, which shows that the advance
        // was kept.
        Assert.Equal(withAdvance.Result.NetSalary, (await host.Run<PayslipDto>(new CalculatePayslipCommand(payslip.Id))).Result.NetSalary);
        // The batch recalculates both payslips of the period.
        Assert.Equal(2, (await host.Run<CalculatePayslipsResultDto>(new CalculatePayslipsCommand(january.Id))).Calculated);

        // The payslip is validated before it is marked paid.
        await host.Run<PayslipDto>(new ChangePayslipStatusCommand(payslip.Id, PayslipAction.Validate));
        var paid = await host.Run<PayslipDto>(new ChangePayslipStatusCommand(payslip.Id, PayslipAction.MarkPaid));
        Assert.Equal(PayslipStatus.Paid, paid.Status);

        var statement = await host.Run<PayslipStatementDto>(new GetPayslipStatementQuery(payslip.Id));
        // The exercice totals on the statement hold the one paid payslip and its net pay.
        Assert.Equal(1, statement.Exercice!.Payslips);
        Assert.Equal(withAdvance.Result.NetSalary, statement.Exercice.NetSalary);

        var summary = (await host.Run<PayslipPageDto>(new GetPayslipsPageQuery(january.Id))).Summary;
        // Of the two payslips, one is paid and the other is still only calculated, hence 2, 1, 0
        // and 1.
        Assert.Equal((2, 1, 0, 1), (summary.Total, summary.Calculated, summary.Validated, summary.Paid));
        // Gross is the sum of both base salaries; the advance does not change it.
        Assert.Equal(6000m + 4000m, summary.Gross);
    }

    [Fact]
    public async Task A_payslip_saved_with_a_stale_etag_is_refused()
    {
        var host = await AppHost.StartAsync();
        var (_, periods) = await host.OpenYearAsync(2025);
        await host.HireAsync("E1", 6000m);
        await host.Run<CreatePayslipsResultDto>(new CreatePayslipsCommand(periods[0].Id));
        var payslip = (await host.Run<PayslipPageDto>(new GetPayslipsPageQuery(periods[0].Id))).Items.Single();

        // The etag is built locally rather than read from the payslip, and the save is refused
        // with a DomainException.
        await Assert.ThrowsAsync<DomainException>(() => host.Run<PayslipDto>(
            new SavePayslipCommand(payslip.Id, PayslipInputs.Empty, Convert.ToBase64String(new byte[8]))));
    }

    [Fact]
    public async Task Paid_leave_taken_and_months_validated_make_the_leave_balance()
    {
        var host = await AppHost.StartAsync();
        var (exercice, periods) = await host.OpenYearAsync(2025);
        var karim = await host.HireAsync("E1", 6000m);
        // Du lundi 10 au vendredi 14 mars : cinq jours ouvrables de la semaine du lundi au samedi.
        await host.Run<AbsenceDto>(new SaveAbsenceCommand(null, karim.Id, AbsenceType.PaidLeave,
            new DateTime(2025, 3, 10), new DateTime(2025, 3, 14), HalfDay.None, null));
        Assert.Single(await host.Run<IReadOnlyList<AbsenceDto>>(new GetAbsencesQuery(karim.Id)));

        await host.Run<CreatePayslipsResultDto>(new CreatePayslipsCommand(periods[0].Id));
        var payslip = (await host.Run<PayslipPageDto>(new GetPayslipsPageQuery(periods[0].Id))).Items.Single();
        await host.Run<PayslipDto>(new ChangePayslipStatusCommand(payslip.Id, PayslipAction.Validate));

        // Un mois validé acquiert 1,5 jour ; 5 jours pris.
        var balance = Assert.Single(await host.Run<IReadOnlyList<LeaveBalanceDto>>(new GetLeaveBalancesQuery(exercice.Id)));
        // Only January was validated: 0 carried over + 1.5 acquired − 5 taken = −3.5.
        Assert.Equal((0m, 1.5m, 5m, -3.5m), (balance.CarriedOver, balance.Acquired, balance.Taken, balance.Balance));
    }

    [Fact]
    public async Task A_loan_instalment_is_deducted_on_the_payslip_and_recorded_as_repaid_on_validation()
    {
        var host = await AppHost.StartAsync();
        var (_, periods) = await host.OpenYearAsync(2025);
        var karim = await host.HireAsync("E1", 6000m);
        // 3 000 spread over 3 instalments gives 1 000 a month.
        var loan = await host.Run<LoanDto>(new SaveLoanCommand(null, karim.Id, LoanType.Loan, new DateTime(2024, 12, 15), 3000m, 3,
            new DateTime(2025, 1, 1), true, "Prêt"));
        Assert.Equal(1000m, loan.Monthly);

        await host.Run<CreatePayslipsResultDto>(new CreatePayslipsCommand(periods[0].Id));
        var payslip = await host.Run<PayslipDto>(new GetPayslipQuery(
            (await host.Run<PayslipPageDto>(new GetPayslipsPageQuery(periods[0].Id))).Items.Single().Id));
        // The instalment appears in the payslip's Advance amount.
        Assert.Equal(1000m, payslip.Result.Advance);
        await host.Run<PayslipDto>(new ChangePayslipStatusCommand(payslip.Id, PayslipAction.Validate));

        var read = Assert.Single(await host.Run<IReadOnlyList<LoanDto>>(new GetLoansQuery(karim.Id)));
        // Validating January records one instalment: 1 000 repaid and 3 000 − 1 000 = 2 000
        // remaining.
        Assert.Equal((1000m, 2000m), (read.Repaid, read.Remaining));
    }

    [Fact]
    public async Task A_home_loan_has_its_repayment_schedule()
    {
        var host = await AppHost.StartAsync();
        var karim = await host.HireAsync("E1", 6000m);
        var loan = await host.Run<HomeLoanDto>(new SaveHomeLoanCommand(null, karim.Id, HomeLoanType.Standard, 12_000m, 6m, 12,
            new DateTime(2025, 1, 31), "Banque", null));
        Assert.Single(await host.Run<IReadOnlyList<HomeLoanDto>>(new GetHomeLoansQuery(karim.Id)));

        var schedule = await host.Run<IReadOnlyList<HomeLoanInstalmentDto>>(new GetHomeLoanScheduleQuery(loan.Id));
        // 12 000 à 6 % sur 12 mois : 12 000 × 0,005 / (1 − 1,005^−12) = 1 032,80 ; 60 d'intérêts le premier mois.
        Assert.Equal(12, schedule.Count);
        // First month: interest 12 000 × 0.005 = 60, principal 1 032.80 − 60 = 972.80, balance 12
        // 000 − 972.80 = 11 027.20.
        Assert.Equal((1032.80m, 60m, 972.80m, 11_027.20m), (schedule[0].Payment, schedule[0].Interest, schedule[0].Principal, schedule[0].Balance));
        // The last instalment brings the balance to zero.
        Assert.Equal(0m, schedule[^1].Balance);
    }
}
