/*
 * Runs the legal declarations end to end on one prepared company. DeclarableAsync imports a single
 * commune from the catalogue and links it to the head-office address, along with the tax, CNSS and
 * CIMR identifiers. It then opens the year, hires one employee, adds the CIMR affiliation and
 * validates the January payslip. The income-tax test records a payment and savings plans and reads
 * the generated XML. The other test builds the Damancom file from pre-established records, then
 * the CIMR declaration, and both tests assert that no errors are reported before checking any
 * figure.
 */
using System.Xml.Linq;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Queries;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.ValueObjects;
using QuadaNex.Infrastructure.Communes;

namespace QuadaNex.Tests.Infrastructure;

public class DeclarationFlowTests
{
    /// <summary>
    /// Un dossier déclarable (IF, CNSS, code CIMR, commune du siège importée du catalogue) et un
    /// salarié à 6 000 affilié à la CIMR, dont le bulletin de janvier 2025 est validé.
    /// </summary>
    private static async Task<(AppHost Host, ExerciceDto Exercice, EmployeeDto Employee)> DeclarableAsync()
    {
        var host = await AppHost.StartAsync();
        // Only one catalogue entry is imported, so the municipality list below has exactly one
        // item, and the company address points to its Id.
        await host.Run<ImportMunicipalitiesResultDto>(new ImportMunicipalitiesCommand(
            CommuneCatalog.All.Where(c => c.Name == "CASABLANCA-Anfa").ToList()));
        var anfa = Assert.Single(await host.Run<IReadOnlyList<ReferenceItemDto>>(new GetReferenceItemsQuery(ReferenceKind.Municipality)));
        var company = Assert.Single(await host.Run<IReadOnlyList<CompanyDto>>(new GetCompaniesQuery()));
        // The company keeps its name; the added identifiers and the CIMR entry in the payroll info
        // are what make it declarable.
        await host.Run<CompanyDto>(new UpdateCompanyCommand(company.Id, company.Name, LegalStatus.Sarl, null, null, "12345678", null, "1234567",
            null, null!, null, null, null, null, null,
            new Address(Guid.NewGuid(), "Siège", "1 bd Zerktouni", null, "Casablanca", "20000", "Maroc", AddressType.HeadOffice, anfa.Id),
            new CompanyPayrollInfo([], null, null, null, null, [new OtherIdentifier("CIMR", "123456")])));

        var (exercice, periods) = await host.OpenYearAsync(2025);
        var hired = await host.HireAsync("E1", 6000m);
        // The hired employee is resaved from its own DTO, so the Etag and all existing fields are
        // kept and only the declaration fields change.
        var employee = await host.Run<EmployeeDto>(EmployeeTests.ToCommand(hired) with
        {
            CnssNumber = "123456789",
            Phone = "06 12 34 56 78",
            Address = new Address(Guid.NewGuid(), "Domicile", "12 rue des Fleurs", null, "Casablanca", "20000", "Maroc", AddressType.Home, null),
            Cimr = new CimrChange(new CimrAffiliation("12345", 5, 6m, new DateTime(2024, 1, 1))),
        });
        // Payslips are created for the first period and the single one is validated, since the
        // declarations below are expected to carry validated pay.
        await host.Run<CreatePayslipsResultDto>(new CreatePayslipsCommand(periods[0].Id));
        var payslip = (await host.Run<PayslipPageDto>(new GetPayslipsPageQuery(periods[0].Id))).Items.Single();
        await host.Run<PayslipDto>(new ChangePayslipStatusCommand(payslip.Id, PayslipAction.Validate));
        return (host, exercice, employee);
    }

    [Fact]
    public async Task The_9421_declares_the_validated_pay_with_payments_and_beneficiaries()
    {
        var (host, exercice, employee) = await DeclarableAsync();
        await host.Run<IncomeTaxPaymentDto>(new SaveIncomeTaxPaymentCommand(exercice.Id, 1, new DateTime(2025, 2, 10), 300m, 0m, 0m,
            PaymentMethod.Transfer, "Q-1"));
        // The payments list may hold entries without an Id; only the saved payment has one.
        var paid = Assert.Single(await host.Run<IReadOnlyList<IncomeTaxPaymentDto>>(new GetIncomeTaxPaymentsQuery(exercice.Id)), p => p.Id is not null);
        Assert.Equal((1, 300m), (paid.Month, paid.Principal));
        // Deux plans d'épargne, aucune stock-option : la liste vide s'enregistre aussi.
        await host.Run<ExerciceBeneficiariesDto>(new SaveExerciceBeneficiariesCommand(exercice.Id,
            [new SavingsPlan(employee.Id, "PE-1", 5, new DateTime(2024, 1, 1), 1000m, 12000m),
             new SavingsPlan(employee.Id, "PE-2", 5, new DateTime(2024, 6, 1), 500.25m, 6000m)], []));
        var beneficiaries = await host.Run<ExerciceBeneficiariesDto>(new GetExerciceBeneficiariesQuery(exercice.Id));
        // Both plans are read back, and the empty stock-option list is stored as empty.
        Assert.Equal((2, 0), (beneficiaries.Plans.Count, beneficiaries.StockOptions.Count));

        var declaration = await host.Run<IncomeTaxDeclarationDto>(new GetIncomeTaxDeclarationQuery(exercice.Id));
        Assert.Empty(declaration.Errors);
        // Only January is validated, so one permanent employee is counted and the gross total is
        // the single 6 000 salary.
        Assert.Equal((1, 6000m), (declaration.Permanent, declaration.GrossTotal));
        var xml = XDocument.Parse(declaration.Xml).Root!;
        Assert.Equal("141.01.01", xml.Element("commune")!.Element("code")!.Value);
        Assert.Equal("E1", xml.Element("listPersonnelPermanent")!.Elements().Single().Element("numMatricule")!.Value);
        // Un virement s'écrit SIR (CH est le chèque).
        var payment = Assert.Single(xml.Element("listVersements")!.Elements());
        Assert.Equal("SIR", payment.Descendants("refMoyenPaiement").Single().Element("code")!.Value);
        // L'en-tête additionne les lignes des plans d'épargne.
        Assert.Equal(2, xml.Element("listBeneficiairesPlanEpargne")!.Elements().Count());
        // 1 000 + 500.25 = 1 500.25 for the first total and 12 000 + 6 000 = 18 000 for the
        // second.
        Assert.Equal(("1500.25", "18000"), (xml.Element("totalmtAbondement")!.Value, xml.Element("totalmtAnuuelRevenuSalarial")!.Value));
    }

    [Fact]
    public async Task Damancom_and_cimr_files_carry_the_validated_month()
    {
        var (host, _, _) = await DeclarableAsync();
        // Three pre-established records are given as the Damancom input; the first and third are
        // padded to 260 characters.
        string[] preestablished =
        [
            ("A00" + "00000000001234").PadRight(260),
            ("A01" + "1234567" + "202501" + "SOCIETE TEST".PadRight(40) + "COMMERCE".PadRight(40) + "1 BD ZERKTOUNI".PadRight(120)
                + "CASABLANCA".PadRight(20) + "20000 " + "01" + "20250201" + "20250210"),
            ("A02" + "1234567" + "202501" + "123456789" + "ALAOUI KARIM".PadRight(60) + "00" + "000000" + "000000" + "000000").PadRight(260),
        ];
        var bds = await host.Run<DamancomBdsDto>(new GetDamancomBdsQuery(preestablished));
        Assert.Empty(bds.Errors);
        // The employee was hired before the month, so it counts as present and not as an entrant.
        Assert.Equal((1, 0, 6000m), (bds.Present, bds.Entrants, bds.RealSalary));
        // Every output line, once split on CRLF, must be exactly 260 characters wide.
        Assert.All(bds.Content!.Split("\r\n", StringSplitOptions.RemoveEmptyEntries), l => Assert.Equal(260, l.Length));

        // Sous le plafond trimestriel (3 × 6 000), une seule ligne, en catégorie 5.
        var cimr = await host.Run<CimrDeclarationDto>(new GetCimrDeclarationQuery(2025, 1));
        // Selecting the messages makes a failed assertion show what was reported.
        Assert.Empty(cimr.Errors.Select(e => e.Message));
        Assert.Equal((1, 1, 6000m), (cimr.Employees, cimr.Lines, cimr.TotalSalary));
    }
}
