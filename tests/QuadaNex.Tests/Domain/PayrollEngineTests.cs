using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Tests.Domain;

/// <summary>
/// Bulletin mensuel d'un salarié permanent, barème 2025 (LegalDefaults.Scale2025), 26 jours par mois,
/// 2 personnes à charge, sans absence ni cumul annuel. Montants attendus calculés à la main.
/// </summary>
public class PayrollEngineTests
{
    private static PayrollInput MonthlyInput(decimal salary) => new(
        new PeriodData(new DateTime(2025, 1, 1), new DateTime(2025, 1, 31)),
        new EmployeeData(ContractType.Permanent, PaymentFrequency.Monthly, new DateTime(2024, 1, 1), Dependants: 2),
        new ProfileData(26m, 8m, SeniorityAuto: true, OvertimeAuto: true, RegularizationMode.Annual, NetRounding.None),
        LegalDefaults.Scale2025,
        salary,
        UnpaidDays: 0, WorkedHolidays: 0, DaysWorked: 26,
        [], [], [],
        Advance: 0,
        HomeLoan: null!, Termination: null!,
        YearToDate.None);

    [Fact]
    public void Monthly_employee_above_the_cnss_ceiling()
    {
        var r = PayrollEngine.Calculate(MonthlyInput(10000m));

        // Un an d'ancienneté : pas de prime (seuil 2 ans), brut = salaire de base.
        Assert.Equal(10000m, r.GrossSalary);
        // CNSS sur le plafond de 6000 : 0,33 + 3,96 + 0,19 = 4,48 % → 268,80 ; AMO 2,26 % sur le brut entier → 226,00.
        Assert.Equal(6000m, r.CnssCeilinged);
        Assert.Equal(268.80m, r.CnssEmployee);
        Assert.Equal(226.00m, r.AmoEmployee);
        // Brut annualisé 120 000 > 78 000 : 25 %, sous le plafond mensuel 35 000 / 12.
        Assert.Equal(2500.00m, r.ProfessionalExpenses);
        // Net imposable 10000 − 268,80 − 226 − 2500 = 7005,20 ; × 12 = 84 062,40 → tranche 30 %, déduction 18 000.
        Assert.Equal(7005.20m, r.NetTaxable);
        Assert.Equal(30m, r.Snapshot.IncomeTaxRate);
        // IR = 7005,20 × 30 % − 18000 / 12 − 2 × 500 / 12 = 2101,56 − 1500 − 83,33 = 518,23.
        Assert.Equal(518.23m, r.IncomeTax);
        // Net = 10000 − 268,80 − 226 − 518,23.
        Assert.Equal(8986.97m, r.NetSalary);
    }

    [Fact]
    public void An_advance_is_taken_from_the_pay_after_the_css()
    {
        var input = MonthlyInput(10000m) with { Legal = LegalDefaults.Scale2025 with { Css = new CssRule(8000m, 1.5m) }, Advance = 1000m };

        var r = PayrollEngine.Calculate(input);

        // La CSS porte sur le net de 8986,97 (seuil 8000 atteint) : 134,80 ; l'avance vient ensuite.
        Assert.Equal(134.80m, r.Css);
        Assert.Equal(8986.97m - 134.80m - 1000m, r.NetSalary);
    }

    [Fact]
    public void A_flat_rate_benefit_in_kind_is_taxed_but_not_paid_in_cash()
    {
        var housing = new EarningInput(Guid.NewGuid(), "LOG", "Logement", EarningKind.BenefitInKind, 500m, null, false,
            TaxRegime.Taxable, 0, TaxRegime.Taxable, 0, false, InNetPay: true);
        var input = MonthlyInput(3000m) with
        {
            Employee = new EmployeeData(ContractType.Occasional, PaymentFrequency.Monthly, new DateTime(2024, 1, 1), 0),
            Earnings = [housing],
        };

        var r = PayrollEngine.Calculate(input);

        // Retenue de 30 % sur 3500 ; seul le salaire de 3000 est versé.
        Assert.Equal(1050m, r.IncomeTax);
        Assert.Equal(1950m, r.NetSalary);
    }

    [Fact]
    public void Simulator_finds_the_smallest_base_reaching_the_net()
    {
        // 9999,99 : AMO 226,00, frais pro 2500,00 (2499,9975 arrondi), net imposable 7005,19,
        // IR 518,22, net 8986,97. 9999,98 donne un net imposable 7005,18, IR 518,22, net 8986,96.
        var (baseSalary, result) = SalarySimulator.BaseForNet(MonthlyInput, 8986.97m);

        Assert.Equal(9999.99m, baseSalary);
        Assert.Equal(8986.97m, result.NetBeforeRounding);
    }
}
