using Microsoft.Extensions.DependencyInjection;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Application.Queries;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Tests.Infrastructure;
using QuadaNex.Infrastructure.Legacy;

namespace QuadaNex.Tests.Legacy;

/// <summary>
/// Reprise d'une société Smart-paie : les données lues passent par LegacyMapping puis par les
/// handlers de l'application, sur la base en mémoire, dans l'ordre de l'assistant de reprise.
/// </summary>
public class LegacyTakeOverTests
{
    private static readonly DateTime Start2024 = new(2024, 1, 1);

    private static LegacyData Data()
    {
        var anfa = Guid.NewGuid();
        var company = new LegacyCompany(Guid.NewGuid(), "Atlas Textile", 2, "12 rue Ibn Batouta", "", anfa, "20000",
            "0522000000", "", "", "contact@atlas.ma", "1234567", "RC 4455", "001234567000089", "IF 778899", "TP 3344");
        var employees = new List<LegacyEmployee>
        {
            // marié, 2 enfants, payé au mois (code 2), par virement, profil de la société
            new("E001", "Karim", "Bennani", "5 rue Atlas", null, anfa, "20000", null, null, "Coupeur", "Atelier",
                new DateTime(1985, 4, 2), new DateTime(2020, 3, 1), null, 1, "BE123456", "111222333", null, null, null,
                1, 2, 2, 3, 2, 6000, "BMCE", "011780000012345678901234", "Virement", null),
            new("E002", "Salma", "Idrissi", null, null, null, null, null, null, "Couturière", "Atelier",
                new DateTime(1992, 9, 15), new DateTime(2021, 6, 15), null, 1, "BK654321", "444555666", null, null, null,
                2, 1, 0, 0, 2, 4500, null, null, "Espèces", null, ProfileName: "Atelier"),
        };
        LegacyPayslip Slip(string number, double gross, double net) => new(number, Start2024, 1, 3, 0,
            26, gross, 0, 0, 0, 0, gross, gross * 0.9, gross * 0.8, gross * 0.1, 100, 0, 0, 0, 0, net,
            gross - net, gross * 0.2, gross, gross, gross * 0.0448, gross * 0.0226);
        return new LegacyData(company, employees,
            [new LegacyMunicipality(anfa, "Anfa", "141.01.01", "Casablanca")],
            Exercices: [new LegacyExercice(Start2024, new DateTime(2024, 12, 31))],
            // E999 n'est pas dans la base reprise : son bulletin et son solde de congé doivent être signalés
            Payslips: [Slip("E001", 6000, 5123.45), Slip("E002", 4500, 3950.10), Slip("E999", 3000, 2800)],
            Absences:
            [
                new LegacyAbsence("E002", new DateTime(2024, 2, 5), new DateTime(2024, 2, 7), 0, 1, " grippe "),
                new LegacyAbsence("E001", new DateTime(2024, 3, 4), new DateTime(2024, 3, 4), 1, 1, null),  // motif 1 : non repris
            ],
            // 4000 restent dus à 500 par mois : 8 échéances
            Loans: [new LegacyLoan("E001", new DateTime(2023, 11, 10), 5000, 10, 500, new DateTime(2023, 12, 1), 4000, false, true, 1)],
            HomeLoans: [new LegacyHomeLoan("E002", 1, 300000, 4.5, new DateTime(2022, 1, 5), 240, 1898)],
            Profiles: [new LegacyProfile("Atelier", false, 8, 26, [8, 8, 8, 8, 8, 4, 0], true, true, 1)],
            Earnings: [new LegacyEarning("Atelier", "Prime de panier", 2, 0, true, true, false, false, false, false, 0, "6171", "PP")],
            Funds: [new LegacyFund("Atelier", "Mutuelle", 2.5, 2.5, 0, 0, true, true, false, 100, "4441", "4441", "6174")],
            LeaveOpenings: [new LegacyLeaveOpening("E001", Start2024, 12.5), new LegacyLeaveOpening("E002", Start2024.AddYears(-1), 4), new LegacyLeaveOpening("E999", Start2024, 2)],
            PayslipEarnings: [new LegacyPayslipLine("E001", Start2024, 1, 0, "Prime de panier", 200)]);
    }

    [Fact]
    public async Task A_legacy_company_is_taken_over_through_the_mapping_and_the_handlers()
    {
        var host = await AppHost.StartAsync("Atlas Textile");
        var data = Data();

        foreach (var profile in LegacyMapping.ToProfiles(data, []))
            await host.Run<ProfileDto>(profile);
        var earnings = await host.Run<IReadOnlyList<EarningDto>>(new GetEarningsQuery(false));
        foreach (var earning in LegacyMapping.ToEarnings(data, earnings.Select(e => e.Code), earnings.Select(e => e.Label)))
            await host.Run<EarningDto>(earning);
        foreach (var fund in LegacyMapping.ToFunds(data, [], []))
            await host.Run<FundDto>(fund);

        var employees = await host.Run<ImportEmployeesResultDto>(new ImportEmployeesCommand(LegacyMapping.ToEmployeeRows(data, false)));
        Assert.Equal(2, employees.Created);
        Assert.Empty(employees.Failures);

        await host.Run<ExerciceChangeDto>(new CreateExerciceCommand("Exercice 2024", Start2024, new DateTime(2024, 12, 31), CloseCurrent: true));

        // seuls les soldes du premier exercice repris comptent : celui de E002 (2023) est écarté ;
        // celui de E999, sans salarié, est signalé
        var openings = await host.Run<ImportLegacyLeaveOpeningsResultDto>(new ImportLegacyLeaveOpeningsCommand(LegacyMapping.ToLeaveOpenings(data, Start2024)));
        Assert.Equal(1, openings.Applied);
        Assert.Equal(["E999 : salarié introuvable."], openings.Failures);

        var payslips = await host.Run<ImportLegacyPayslipsResultDto>(new ImportLegacyPayslipsCommand(LegacyMapping.ToPayslipRows(data)));
        Assert.Equal(2, payslips.Created);
        Assert.Equal(["E999 01/2024 : salarié introuvable."], payslips.Failures);

        var staff = await host.Use<IEmployeeRepository, IReadOnlyList<Employee>>(r => r.ListAsync(false, null));
        var karim = staff.Single(e => e.Number == "E001");
        var salma = staff.Single(e => e.Number == "E002");

        var absences = LegacyMapping.ToAbsences(data);
        Assert.Equal(1, absences.Skipped);
        foreach (var a in absences.Items)
            await host.Run<AbsenceDto>(new SaveAbsenceCommand(null, staff.Single(e => e.Number == a.EmployeeNumber).Id, a.Type, a.StartDate, a.EndDate, a.Half, a.Note));
        var loans = LegacyMapping.ToLoans(data, Start2024);
        foreach (var l in loans.Items)
            await host.Run<LoanDto>(new SaveLoanCommand(null, karim.Id, l.Type, l.EncodedOn, l.Amount,
                l.InstalmentCount, l.FirstInstalmentDate, l.AutomaticInstalment, l.Note!));
        foreach (var h in LegacyMapping.ToHomeLoans(data).Items)
            await host.Run<HomeLoanDto>(new SaveHomeLoanCommand(null, salma.Id, h.Type, h.Amount,
                h.AnnualRate, h.InstalmentCount, h.FirstInstalment, null, h.Note));

        // salariés et leurs contrats : E002 suit le profil repris, E001 le profil par défaut
        var profiles = await host.Run<IReadOnlyList<ProfileDto>>(new GetProfilesQuery());
        var contract = Assert.Single(karim.Contracts);
        Assert.Equal((ContractType.Permanent, new DateTime(2020, 3, 1), PaymentFrequency.Monthly), (contract.Type, contract.StartDate, contract.Frequency));
        Assert.Equal(profiles.Single(p => p.IsDefault).Id, contract.ProfileId);
        Assert.Equal(profiles.Single(p => p.Name == "Atelier").Id, Assert.Single(salma.Contracts).ProfileId);
        Assert.Equal((Sex.Male, MaritalStatus.Married, PaymentMethod.Transfer), (karim.Sex, Assert.Single(karim.Families).MaritalStatus, karim.PaymentMethod));
        Assert.Equal(PaymentMethod.Cash, salma.PaymentMethod);

        // le bulletin tel qu'il était : montants et ligne de gain repris, payé
        var slip = await host.Use<IServiceProvider, Payslip>(async sp =>
        {
            var exercice = Assert.Single(await sp.GetRequiredService<IExerciceRepository>().ListAsync());
            var january = (await sp.GetRequiredService<IPeriodRepository>().ListByExerciceAsync(exercice.Id)).Single(p => p.Month == 1);
            return (await sp.GetRequiredService<IPayslipRepository>().ListByPeriodAsync(january.Id, null)).Single(p => p.EmployeeId == karim.Id);
        });
        Assert.True(slip.IsLegacy);
        Assert.Equal(PayslipStatus.Paid, slip.Status);
        Assert.Equal((6000m, 5123.45m, 100m), (slip.Result!.GrossSalary, slip.Result.NetSalary, slip.Result.IncomeTax));
        Assert.Contains(slip.Result.Lines, l => l.Label == "Prime de panier" && l.EmployeeAmount == 200m);

        // congés d'ouverture, absence, prêt (le reste dû, rapproché de l'exercice d'ouverture), prêt logement
        Assert.Equal(new QuadaNex.Domain.ValueObjects.LeaveOpening(Start2024, 12.5m), karim.LeaveOpening);
        Assert.Null(salma.LeaveOpening);
        var absence = Assert.Single(await host.Run<IReadOnlyList<AbsenceDto>>(new GetAbsencesQuery()));
        Assert.Equal((salma.Id, AbsenceType.Sickness, new DateTime(2024, 2, 5), new DateTime(2024, 2, 7), "grippe"),
            (absence.EmployeeId, absence.Type, absence.StartDate, absence.EndDate, absence.Note));
        var loan = Assert.Single(await host.Use<ILoanRepository, IReadOnlyList<Loan>>(r => r.ListAsync(null)));
        Assert.Equal((karim.Id, LoanType.Loan, 4000m, 8, Start2024, new DateTime(2023, 11, 10)),
            (loan.EmployeeId, loan.Type, loan.Amount, loan.Months, loan.StartDate, loan.Date));
        var homeLoan = Assert.Single(await host.Use<IHomeLoanRepository, IReadOnlyList<HomeLoan>>(r => r.ListAsync(null)));
        Assert.Equal((salma.Id, HomeLoanType.Standard, 300000m, 240), (homeLoan.EmployeeId, homeLoan.Type, homeLoan.Principal, homeLoan.Months));
    }
}
