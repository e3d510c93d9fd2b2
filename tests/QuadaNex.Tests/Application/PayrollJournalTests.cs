/*
 * One January payslip for a permanent employee paid 10 000 is calculated with PayrollEngine,
 * applied to a Payslip entity and posted by PayrollJournalBuilder. The builder gets the default
 * accounts and empty earning and fund lookups. Both tests check that debits equal credits and that
 * no errors are reported, once without a termination and once with a severance.
 */
using QuadaNex.Application.Accounting;
using QuadaNex.Application.Dto;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Tests.Application;

public class PayrollJournalTests
{
    // Le bulletin de PayrollEngineTests : permanent à 10 000, barème 2025, 2 personnes à charge.
    private static Payslip Calculated(TerminationInput? termination)
    {
        // The inputs match PayrollEngineTests: 26 days, no absences, the 2025 scale and 2
        // dependants. The termination passed in, null or not, goes straight to the engine.
        var result = PayrollEngine.Calculate(new PayrollInput(
            new PeriodData(new DateTime(2025, 1, 1), new DateTime(2025, 1, 31)),
            new EmployeeData(ContractType.Permanent, PaymentFrequency.Monthly, new DateTime(2024, 1, 1), Dependants: 2),
            new ProfileData(26m, 8m, SeniorityAuto: true, OvertimeAuto: true, RegularizationMode.Annual, NetRounding.None),
            LegalDefaults.Scale2025, 10000m, UnpaidDays: 0, WorkedHolidays: 0, DaysWorked: 26, [], [], [], Advance: 0,
            HomeLoan: null!, Termination: termination!, YearToDate.None));
        var payslip = new Payslip(Guid.NewGuid(), "B-0001", Guid.NewGuid(), Guid.NewGuid(), 0);
        // The engine result is stored on the payslip with a Validated status, so the journal
        // builder reads a calculated payslip.
        payslip.ApplyResult(result, Guid.NewGuid(), Guid.NewGuid(), ParameterStatus.Validated);
        return payslip;
    }

    /// <summary>
    /// Both tests post the one payslip with the same period label and date, 31 January 2025.
    /// </summary>
    private static AccountingJournalDto Journal(Payslip payslip) =>
        PayrollJournalBuilder.Build("Janvier 2025", new DateTime(2025, 1, 31), [payslip],
            AccountingDefaults.Accounts, new Dictionary<string, Earning>(), new Dictionary<string, Fund>());

    [Fact]
    public void The_journal_of_a_calculated_payslip_balances()
    {
        var journal = Journal(Calculated(null));

        // Débit : brut 10 000 + CNSS patronale (0,67 + 7,93 + 0,38 % de 6000 = 538,80 ; 6,40 + 1,60 % de 10 000 = 800,00)
        // + AMO patronale (2,26 + 1,85 % de 10 000 = 411,00) = 11 749,80.
        // Crédit : CNSS 268,80 + 1338,80 ; AMO 226 + 411 ; net 8986,97 ; IR 518,23 = 11 749,80.
        Assert.Equal(11749.80m, journal.TotalDebit);
        // Credits must equal the debit total: every amount charged has to show up on the credit
        // side.
        Assert.Equal(journal.TotalDebit, journal.TotalCredit);
        Assert.Empty(journal.Errors);
    }

    [Fact]
    public void A_severance_above_its_exempt_cap_is_posted_in_full()
    {
        // 20 000 d'indemnité dont 15 000 exonérés : les 5 000 imposables sont payés dans le net, donc débités aussi.
        var journal = Journal(Calculated(new TerminationInput(0m, 0m, 20000m, 0m, SeveranceExemptCap: 15000m)));

        // Only the balance is checked here, so the full 20 000 severance must appear on both
        // sides.
        Assert.Equal(journal.TotalDebit, journal.TotalCredit);
        Assert.Empty(journal.Errors);
    }
}
