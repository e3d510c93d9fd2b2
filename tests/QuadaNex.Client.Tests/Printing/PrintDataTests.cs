/*
 * Builds one employee and one hand-written calculated payslip, adds an employer amount and an
 * information line, then fills a single dictionary with PrintData.Employee and PrintData.Payslip.
 * It checks the entries the template reads: employee details, payslip header, 32 printed lines,
 * totals, cumulative figures and leave. Last, it checks that a payslip without a result is
 * refused.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Services.Printing;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Client.Tests.Printing;

/// <summary>Les données que le modèle du bulletin imprime, assemblées comme pour l'aperçu.</summary>
public sealed class PrintDataTests
{
    [Fact]
    public void A_calculated_payslip_gives_its_lines_totals_and_employee_to_the_template()
    {
        // One date starts the contract, the salary revision and the family situation.
        var hired = new DateTime(2024, 1, 1);
        var sara = new EmployeeDto(Guid.NewGuid(), Guid.NewGuid(), "0042", "Sara", "Alami", null, Sex.Female, "MA", "BE42",
            null, null, null, null, null, null, null, null, null, null, hired, null, EmployeeSituation.Working,
            [new Contract(Guid.NewGuid(), ContractType.Permanent, hired, null, Guid.NewGuid(), PaymentFrequency.Monthly, null, null)],
            [new SalaryRevision(Guid.NewGuid(), hired, 4000m, null)],
            [new FamilySituation(Guid.NewGuid(), hired, MaritalStatus.Married, 2, 3)],
            null, OtherIdentifiers: [new OtherIdentifier("cimr", "C-77")]);
        // 4 000 de brut, CNSS 4,48 % = 179,20, AMO 2,26 % = 90,40, pas d'IR, 500 d'avance : net 3 230,40.
        var slip = Slips.Slip(sara.Id, sara.Number, sara.FullName, Slips.Period(1, "Janvier 2025"), 4000m, 179.20m, 90.40m, 0m, 500m);
        // The CNSS line gets an employer amount of 400, and a paid-days information line is
        // appended. The with-expressions keep everything else.
        slip = slip with
        {
            Result = slip.Result with
            {
                Lines = [.. slip.Result.Lines.Select(l => l.Code == "CNSS" ? l with { EmployerAmount = 400m } : l),
                    new PayrollLine("JOURS", "Jours payés", LineCategory.Information, 0m, 0m, 26m, 0m)],
            },
        };

        // Comme PayslipPrinting : le salarié, puis le bulletin.
        var data = new Dictionary<string, object?> { ["Salarie"] = PrintData.Employee(sara, sara.Contracts.LastOrDefault()?.Type) };
        PrintData.Payslip(data, slip, "DH");

        // These casts also check the exact dictionary types PrintData produces. The employee entry
        // holds non-nullable values.
        var employee = (Dictionary<string, object>)data["Salarie"]!;
        Assert.Equal(("Permanent", "Marié(e)", 3, "C-77"),
            (employee["Contrat"], employee["SituationFamiliale"], employee["PersonnesACharge"], employee["Cimr"]));
        var payslip = (Dictionary<string, object?>)data["Bulletin"]!;
        // A calculated slip prints as "Calculé" and is still flagged as a draft.
        Assert.Equal(("Calculé", true), (payslip["Statut"], payslip["EstBrouillon"]));

        // Les gains en colonne Gain, les cotisations en Retenue, l'information à part, puis des
        // lignes blanches jusqu'aux 32 lignes du cadre.
        var lines = (List<Dictionary<string, object?>>)data["Lignes"]!;
        // Five real lines (BASE, CNSS, AMO, IR, JOURS) plus 27 blank rows fill the 32-row frame.
        Assert.Equal(32, lines.Count);
        Assert.Equal((4000m, null), (lines[0]["Gain"], lines[0]["Retenue"]));
        // The rate 4.48 comes from the CNSS line and the employer 400 from the override above.
        Assert.Equal((null, 179.20m, 4.48m, 400m), (lines[1]["Gain"], lines[1]["Retenue"], lines[1]["Taux"], lines[1]["Patronal"]));
        // L'IR nul ne s'imprime pas.
        Assert.Null(lines[3]["Retenue"]);
        // lines[4] is the appended JOURS line: nothing withheld, 26 in the information column.
        Assert.Equal((null, 26m), (lines[4]["Retenue"], lines[4]["Information"]));
        // Padding rows carry a non-breaking space as their label.
        Assert.Equal("\u00A0", lines[5]["Libelle"]);

        var totals = (Dictionary<string, object?>)data["Totaux"]!;
        // Contributions are 179.20 + 90.40 = 269.60. Adding the 500 advance gives 769.60 withheld.
        // The net is 4000 − 769.60 = 3230.40.
        Assert.Equal((4000m, 269.60m, 769.60m, 3230.40m),
            (totals["Brut"], totals["Cotisations"], totals["TotalRetenues"], totals["NetAPayer"]));
        // Sans relevé, les cumuls sont ceux du seul bulletin et les congés restent vides.
        var cumulated = (Dictionary<string, object?>)data["Cumuls"]!;
        Assert.Equal((1, 3230.40m), (cumulated["Bulletins"], cumulated["Net"]));
        Assert.Null(((Dictionary<string, object?>)data["Conges"]!)["Solde"]);

        // A null Result makes PrintData.Payslip throw instead of printing.
        Assert.Throws<InvalidOperationException>(() => PrintData.Payslip(data, slip with { Result = null! }, "DH"));
    }
}
