/*
 * Builds a small legacy data set in memory, passes it to the migration view-model's take-over step
 * on a signed-in service provider, then reads the result back through the employee, fiscal-year
 * and payslip services and the migration report. The assertions cover salaries, the leave opening,
 * how fiscal years are opened and closed, payslip status, amounts and lines, fortnightly slips,
 * and which records are refused or taken over. Data() creates new Guids on each call.
 */
using Microsoft.Extensions.DependencyInjection;
using QuadaNex.Client.Tests.Services;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Client.Wpf.ViewModels;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.ValueObjects;
using QuadaNex.Infrastructure.Legacy;

namespace QuadaNex.Client.Tests.Legacy;

/// <summary>
/// Reprise d'une société Smart-paie par l'étape de reprise de <see cref="LegacyMigrationViewModel"/>,
/// sur les services locaux du client, tels que son enregistrement les câble.
/// </summary>
public sealed class LegacyTakeOverTests
{
    /// <summary>
    /// Shared start dates, so each payslip, leave opening and fiscal year in the data points at the
    /// same start date as the assertions.
    /// </summary>
    private static readonly DateTime Start2023 = new(2023, 1, 1);
    private static readonly DateTime Start2024 = new(2024, 1, 1);

    /// <summary>
    /// The local functions fix every argument except the ones the test varies. Slip takes the net
    /// as given and derives its other amounts as fixed fractions of the gross. Unless overridden, a
    /// slip is validated, of type 3 and of order 0.
    /// </summary>
    private static LegacyData Data()
    {
        // This same Guid is the company's municipality and the identifier of the single
        // municipality in the data.
        var anfa = Guid.NewGuid();
        var company = new LegacyCompany(Guid.NewGuid(), "Atlas Textile", 2, "12 rue Ibn Batouta", "", anfa, "20000",
            "0522000000", "", "", "contact@atlas.ma", "1234567", "RC 4455", "001234567000089", "778899", "TP 3344");
        LegacyEmployee Staff(string number, string lastName, double salary) => new(number, "Karim", lastName, null, null, null,
            null, null, null, "Coupeur", "Atelier", new DateTime(1985, 4, 2), new DateTime(2020, 3, 1), null, 1, "BE" + number,
            "111" + number, null, null, null, 1, 1, 0, 0, 2, salary, null, null, "Virement", null);
        LegacyPayslip Slip(string number, DateTime start, int month, double gross, double net, bool validated = true, int type = 3, int order = 0) => new(
            number, start, month, type, order, 26, gross, 0, 0, 0, 0, gross, gross * 0.9, gross * 0.8, gross * 0.1, 100, 0, 0, 0, 0,
            net, gross - net, gross * 0.2, gross, gross, gross * 0.0448, gross * 0.0226, validated);
        // The fiscal years are listed newest first, yet the assertions expect 2023 closed and 2024
        // open.
        return new LegacyData(company,
            [Staff("E001", "Bennani", 6000), Staff("E002", "Idrissi", 4500), Staff("E003", "Tazi", 5000)],
            [new LegacyMunicipality(anfa, "Anfa", "141.01.01", "Casablanca")],
            Exercices: [new LegacyExercice(Start2024, new DateTime(2024, 12, 31)), new LegacyExercice(Start2023, new DateTime(2023, 12, 31))],
            // E003 n'était pas validé en janvier 2024 : brouillon ; E999 n'est pas dans la base reprise.
            Payslips:
            [
                Slip("E001", Start2023, 12, 6000, 5100), Slip("E002", Start2023, 12, 4500, 3950), Slip("E003", Start2023, 12, 5000, 4300),
                Slip("E001", Start2024, 1, 6000, 5123.45), Slip("E002", Start2024, 1, 4500, 3950.10), Slip("E003", Start2024, 1, 5000, 4300, false),
                Slip("E001", Start2024, 2, 6000, 5123.45), Slip("E999", Start2024, 1, 3000, 2800),
                // E002 payé à la quinzaine en février (type 1) : deux bulletins, de rang 1 et 2.
                Slip("E002", Start2024, 2, 2250, 1975, type: 1, order: 1), Slip("E002", Start2024, 2, 2250, 1975, type: 1, order: 2),
            ],
            // Seul le solde du premier exercice repris compte.
            LeaveOpenings: [new LegacyLeaveOpening("E001", Start2023, 12.5), new LegacyLeaveOpening("E002", Start2024, 4)],
            Loans: [new LegacyLoan("E001", new DateTime(2023, 11, 10), 5000, 10, 500, new DateTime(2023, 12, 1), 4000, false, true, 1)],
            HomeLoans: [new LegacyHomeLoan("E002", 1, 300000, 4.5, new DateTime(2022, 1, 5), 240, 1898)],
            PayslipEarnings: [new LegacyPayslipLine("E001", Start2024, 1, 0, "Prime de panier", 200)]);
    }

    [Fact]
    public async Task A_legacy_company_is_taken_over_by_the_migration_step()
    {
        var services = await LocalServicesTests.SignedInAsync();
        // ActivatorUtilities resolves the view-model's constructor dependencies from the signed-in
        // provider.
        var migration = ActivatorUtilities.CreateInstance<LegacyMigrationViewModel>(services);

        await migration.TakeOverAsync(Data(), anonymize: false);

        var employees = services.GetRequiredService<IEmployeeService>();
        // Sorting by number gives E001, E002, E003, so the expected salaries are 6000, 4500, 5000,
        // and staff[0] is E001.
        var staff = (await employees.GetEmployeesAsync()).OrderBy(e => e.Number).ToList();
        Assert.Equal([6000m, 4500m, 5000m], staff.Select(e => e.CurrentSalary));
        Assert.Equal(new LeaveOpening(Start2023, 12.5m), (await employees.GetEmployeeAsync(staff[0].Id)).LeaveOpening);

        // Chaque exercice clôture le précédent : 2023 clos, 2024 ouvert.
        var exercices = services.GetRequiredService<IExerciceService>();
        // Ordered by start date, years[0] is 2023 and years[1] is 2024.
        var years = (await exercices.GetExercicesAsync()).OrderBy(e => e.StartDate).ToList();
        Assert.Equal([ExerciceStatus.Closed, ExerciceStatus.Open], years.Select(e => e.Status));

        var payslips = services.GetRequiredService<IPayslipService>();
        var january = (await exercices.GetPeriodsAsync(years[1].Id)).Single(p => p.Month == 1);
        var slips = (await payslips.GetPayslipsAsync(january.Id)).OrderBy(p => p.EmployeeNumber).ToList();
        // In number order E001 and E002 are paid, and E003 is a draft because its January slip was
        // not validated.
        Assert.Equal([PayslipStatus.Paid, PayslipStatus.Paid, PayslipStatus.Draft], slips.Select(p => p.Status));
        var paid = await payslips.GetPayslipAsync(slips[0].Id);
        // The net of 5123.45 is the legacy figure kept as is. The slip helper's fractions of the
        // gross would not give it.
        Assert.Equal((6000m, 5123.45m), (paid.Result.GrossSalary, paid.Result.NetSalary));
        // The earning line recorded for E001 in January 2024 ends up on that payslip.
        Assert.Contains(paid.Result.Lines, l => l.Label == "Prime de panier" && l.EmployeeAmount == 200m);
        var february = (await exercices.GetPeriodsAsync(years[1].Id)).Single(p => p.Month == 2);
        // February holds E001's monthly slip (fortnight 0) and E002's two fortnightly slips, ranks
        // 1 and 2.
        Assert.Equal([0, 1, 2], (await payslips.GetPayslipsAsync(february.Id)).Select(p => p.Fortnight).Order());

        // Le seul refus est le bulletin d'un salarié inconnu ; prêts et prêt logement sont repris.
        Assert.Equal(["      Échec : E999 01/2024 : salarié introuvable."], migration.Report.Where(l => l.Contains("Échec")));
        Assert.Contains("   Prêts : 1 repris, 0 écarté(s), 0 en échec.", migration.Report);
        Assert.Contains("   Prêts logement : 1 repris, 0 écarté(s), 0 en échec.", migration.Report);
    }
}
