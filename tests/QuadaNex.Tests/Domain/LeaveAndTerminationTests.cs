using QuadaNex.Domain.Payroll;

namespace QuadaNex.Tests.Domain;

public class LeaveAndTerminationTests
{
    [Fact]
    public void Leave_accrual_adds_the_five_year_bonus()
    {
        // Embauche 1er mars 2014, service au 31 décembre 2024 : 130 mois = 10,83 ans → 2 périodes de 5 ans.
        // 1,5 j + 2 × 1,5 / 12 = 1,75 j, sous le maximum de 30 / 12 = 2,5 j.
        var earned = LeaveCalculator.EarnedInMonth(LegalDefaults.Scale2025.Leave, new DateTime(2014, 3, 1), new DateTime(2025, 1, 1));

        Assert.Equal(1.75m, earned);
    }

    [Fact]
    public void Severance_sums_the_bands_and_needs_six_months()
    {
        var rule = LegalDefaults.Scale2025.Severance;

        // 12 ans : 5 × 96 + 5 × 144 + 2 × 192 = 1584 h = 198 jours de 8 h ; 10400 / 26 = 400 par jour → 79 200.
        var years = ServiceLength.Years(new DateTime(2013, 1, 1), new DateTime(2024, 12, 31));
        Assert.Equal(12m, years);
        Assert.Equal(79200.00m, TerminationCalculator.Severance(years, 10400m, 8m, 26m, rule));

        // 5 mois de service : sous le minimum de 0,5 an, rien n'est dû.
        var shortService = ServiceLength.Years(new DateTime(2024, 8, 1), new DateTime(2024, 12, 31));
        Assert.Equal(0m, TerminationCalculator.Severance(shortService, 10400m, 8m, 26m, rule));
    }
}
