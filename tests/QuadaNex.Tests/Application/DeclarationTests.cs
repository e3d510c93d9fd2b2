/*
 * The tests build employees by hand with Staff and feed them to three declaration builders. The
 * Damancom BDS builder is checked against a parsed pre-established file, then the CIMR quarterly
 * builder, then the 9421 income-tax builder, whose XML is parsed back. Each test builds its own
 * input and checks fixed-width layouts, counts, warnings and totals. All the employees and the
 * exercice share CompanyId.
 */
using System.Xml.Linq;
using QuadaNex.Application.Declarations;
using QuadaNex.Application.Declarations.Cimr;
using QuadaNex.Application.Declarations.Damancom;
using QuadaNex.Application.Dto;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Tests.Application;

/// <summary>Fichiers de déclaration (Damancom, CIMR, 9421) bâtis sur des salariés faits à la main.</summary>
public class DeclarationTests
{
    /// <summary>
    /// CompanyId is created once per test run and shared by every Staff employee and by the 9421
    /// exercice, so they all belong to one company.
    /// </summary>
    private static readonly Guid CompanyId = Guid.NewGuid();

    /// <summary>
    /// Staff takes the last name before the first name, but it hands them to Employee and
    /// UpdateIdentity first-then-last. CNSS and CIN are nullable so a test can build an entrant
    /// with no CNSS number, and situation can mark someone as leaving.
    /// </summary>
    private static Employee Staff(string number, string last, string first, string? cnss, string? cin,
        EmployeeSituation? situation = null, DateTime? birth = null, Sex? sex = null, string? phone = null, string? email = null)
    {
        // The hire date is fixed at 1 January 2020, the same date the CIMR test uses for the
        // family situation and the affiliation start.
        var e = new Employee(CompanyId, number, first, last, new DateTime(2020, 1, 1));
        // Every employee gets the same home address in Casablanca. Phone and email stay null
        // unless the caller passes them, as only the CIMR test does.
        e.UpdateIdentity(first, last, birth, sex, null, cin, cnss, null, null, null,
            new Address(Guid.NewGuid(), "Domicile", "12 rue des Fleurs", null, "Casablanca", "20000", "Maroc", AddressType.Home, null),
            phone, email, null, null, null, situation);
        return e;
    }

    /// <summary>
    /// The Damancom test parses a pre-established file, builds the BDS from it and two payroll
    /// employees, and checks the B records field by field.
    /// </summary>
    [Fact]
    public void Damancom_bds_lines_are_260_wide_and_carry_the_control_sums()
    {
        // Fichier préétabli : A00 (n° de transfert), A01 (dossier), deux assurés A02.
        var a01 = "A01" + "1234567" + "202501" + "SOCIETE TEST SARL".PadRight(40) + "COMMERCE".PadRight(40)
            + "12 RUE DES FLEURS".PadRight(120) + "CASABLANCA".PadRight(20) + "20000 " + "01" + "20250201" + "20250210";
        // a01 needs no padding: 3 + 7 + 6 + 40 + 40 + 120 + 20 + 6 + 2 + 8 + 8 adds up to exactly
        // 260 characters. The A00 and A02 records are padded to that width.
        string[] file =
        [
            ("A00" + "00000000001234").PadRight(260),
            a01,
            ("A02" + "1234567" + "202501" + "123456789" + "ALAMI AHMED".PadRight(60) + "02" + "000600" + "000000" + "000600").PadRight(260),
            ("A02" + "1234567" + "202501" + "987654321" + "BENNANI SARA".PadRight(60) + "00" + "000000" + "000000" + "000000").PadRight(260),
        ];
        // The parsed pre-established data carries the insured people, and Build matches the
        // payroll employees against them.
        var pre = DamancomPreestablishedParser.Parse(file);

        // Un assuré connu, sortant (SO, rang 1) ; un entrant sans n° CNSS mais avec sa CIN ; Bennani est absente de la paie.
        var bds = DamancomBdsBuilder.Build(pre, "1234567",
        [
            new DamancomEmployee(Staff("001", "Alami", "Ahmed", "123456789", "BE123456", EmployeeSituation.Outgoing), 26m, 5000.00m, 5000.00m),
            new DamancomEmployee(Staff("002", "Idrissi", "Omar", null, "AB123456"), 10.5m, 2000.50m, 2000.50m),
        ]);

        // Warnings do not block the file: Errors stays empty while Warnings holds two entries.
        Assert.Empty(bds.Errors);
        Assert.Equal(2, bds.Warnings.Count);
        // One insured person from the pre-established list is paid and counted as present. The
        // employee with no CNSS number counts as the one entrant.
        Assert.Equal((1, 1), (bds.Present, bds.Entrants));
        // The records come in order B00 at index 0 through B06 at index 6, which is why the checks
        // below read Lines[2], [4] and [6]. Their slices start at 16, past the 3-character record
        // type, the 7-digit affiliate number and the 6-digit period.
        Assert.Equal(["B00", "B01", "B02", "B03", "B04", "B05", "B06"], bds.Lines.Select(l => l[..3]));
        // Every output record has the same 260-character width as the input file.
        Assert.All(bds.Lines, l => Assert.Equal(260, l.Length));

        // B01 reprend l'A01 champ pour champ.
        Assert.Equal("B01" + a01[3..], bds.Lines[1]);
        // Contrôle B02 : 123456789 + 0 à reverser + 26 jours + 500000 + 500000 centimes + rang 1 = 124456816.
        Assert.Equal("B02" + "1234567" + "202501" + "123456789" + "ALAMI AHMED".PadRight(60) + "02" + "000600" + "000000" + "000600"
            + "000000" + "26" + "0000000500000" + "000500000" + "SO" + "0000000000124456816" + new string(' ', 104), bds.Lines[2]);
        // B04 : n° 0, CIN, 10,5 jours → 10, 2000,50 → 200050 centimes ; contrôle 0 + 10 + 200050 + 200050 = 400110.
        Assert.Equal("000000000" + "IDRISSI OMAR".PadRight(60) + "AB123456" + "10" + "0000000200050" + "000200050" + "0000000000000400110",
            bds.Lines[4][16..136]);
        // B06 : 2 salariés, somme des n° 123456789, 36 jours, 700050 réels et plafonnés, contrôle 124456816 + 400110 = 124856926.
        Assert.Equal("000002" + "000000123456789" + "000036" + "000000000700050" + "0000000700050" + "0000000000124856926",
            bds.Lines[6][16..90]);
    }

    /// <summary>
    /// The CIMR test checks that a salary above the quarter ceiling is split into two lines, and
    /// that an employee without pay is left out of the file.
    /// </summary>
    [Fact]
    public void Cimr_line_splits_the_salary_at_the_quarter_ceiling()
    {
        // The phone "06 12 34 56 78" comes out as "00212612345678", without spaces, without the
        // leading 0 and with 00212 in front. The email comes out in capitals, and the birth date
        // is written day, month, year as 10051985.
        var ahmed = Staff("001", "Alami", "Ahmed", "123456789", "BE123456", birth: new DateTime(1985, 5, 10), sex: Sex.Male,
            phone: "06 12 34 56 78", email: "a@b.ma");
        ahmed.AddFamilySituation(new DateTime(2020, 1, 1), MaritalStatus.Married, 2, 2);
        // SplitAtCnssCeiling is true only for Ahmed, so only his salary is cut at the ceiling.
        ahmed.ChangeCimr(new CimrAffiliation("12345", 5, 6m, new DateTime(2020, 1, 1), SplitAtCnssCeiling: true));
        // Affiliée, active, mais sans bulletin validé du trimestre : hors fichier, avec un avertissement.
        var sara = Staff("002", "Bennani", "Sara", "987654321", "BK654321");
        // Sara is affiliated without the split flag and is given a zero amount below.
        sara.ChangeCimr(new CimrAffiliation("54321", 5, 6m, new DateTime(2020, 1, 1)));

        // The builder receives the quarter 1 of 2025, a ceiling of 18 000, and one pair of values
        // per employee.
        var cimr = CimrDeclarationBuilder.Build("123456", 2025, 1, 18000m,
            [new CimrEmployee(ahmed, 25000m, 3), new CimrEmployee(sara, 0m, 0)]);

        // There are no errors and a single warning, and only one employee is counted, since Sara
        // is left out.
        Assert.Empty(cimr.Errors);
        Assert.Single(cimr.Warnings);
        Assert.Equal(1, cimr.Employees);
        // 25 000 au-delà du plafond de 18 000 : 18 000 en catégorie 5, 7 000 en catégorie 95.
        Assert.Equal(2, cimr.Lines.Count);
        // Each CIMR line is 190 characters wide.
        Assert.All(cimr.Lines, l => Assert.Equal(190, l.Length));
        // Amounts are written in centimes on 10 digits, so 18 000.00 becomes 0001800000, and the 6
        // % rate becomes 0600. The amount field starts at offset 98, after 1 + 6 + 2 + 9 + 4 + 25
        // + 25 + 6 + 1 + 1 + 8 + 8 + 1 + 1 characters.
        Assert.Equal("2" + "123456" + "05" + "000012345" + "0600" + "ALAMI".PadRight(25) + "AHMED".PadRight(25) + "001   "
            + "M" + "M" + "01012020" + "10051985" + "M" + "2" + "0001800000" + "00000000" + "BE123456  " + "0123456789"
            + "00212612345678" + "A@B.MA".PadRight(35) + "1" + "2025", cimr.Lines[0]);
        // Offset 7 skips the first character and the 6-digit company number to reach the category,
        // which is 95 on the overflow line.
        Assert.Equal("95", cimr.Lines[1][7..9]);
        // The overflow line holds the 7 000.00 above the ceiling at the same offset, 98, as the 18
        // 000.00 on the first line.
        Assert.Equal("0000700000", cimr.Lines[1][98..108]);
    }

    /// <summary>
    /// The 9421 test builds a yearly declaration for four contracts, turns it into XML and reads
    /// the values back from the parsed document.
    /// </summary>
    [Fact]
    public void Income_tax_9421_xml_declares_each_contract_in_its_list_with_the_totals()
    {
        // The tax identifier "12345678" given to UpdateProfile is what comes out as
        // identifiantFiscal.
        var company = new Company("Société Test", "TEST", null, "1234567", "admin");
        company.UpdateProfile("Société Test", null, null, null, "12345678", null, "1234567", null, null, null, null, null, null, null,
            new Address(Guid.NewGuid(), "Siège", "1 bd Zerktouni", null, "Casablanca", "20000", "Maroc", AddressType.HeadOffice, null));
        // The exercice dates give exerciceFiscalDu, 2025-01-01, and annee, 2025.
        var exercice = new ExerciceDto(Guid.NewGuid(), CompanyId, "2025", new DateTime(2025, 1, 1), new DateTime(2025, 12, 31), ExerciceStatus.Open);

        // Year fills BaseSalary and GrossSalary with the same gross and gives every employee
        // married status with 2 dependants. A non-zero exempt amount becomes a one-entry
        // dictionary under a fresh Guid.
        EmployeeYear Year(Employee e, ContractType contract, decimal gross, decimal taxable, decimal netTaxable, decimal tax,
            decimal days, decimal cnss = 0, decimal amo = 0, decimal professional = 0, decimal exempt = 0) => new(
            e, contract, MaritalStatus.Married, Dependants: 2, ProfessionalExpenseRate: 25m, BaseSalary: gross, GrossSalary: gross,
            TaxableGross: taxable, ProfessionalExpenses: professional, NetTaxable: netTaxable, IncomeTax: tax, PaidDays: days,
            Cnss: cnss, Amo: amo, RetirementFunds: 0, OtherFunds: 0, HomeLoan: 0,
            ExemptAmounts: exempt == 0 ? new Dictionary<Guid, decimal>() : new Dictionary<Guid, decimal> { [Guid.NewGuid()] = exempt });

        // Permanent : 12 × 10 000 ; CNSS 12 × 268,80 ; AMO 12 × 226 ; frais pro 25 % ; net imposable 12 × 7005,20 ; IR 12 × 518,23.
        var years = new[]
        {
            Year(Staff("001", "Alami", "Ahmed", "123456789", "BE123456"), ContractType.Permanent,
                120000m, 120000m, 84062.40m, 6218.76m, days: 330m, cnss: 3225.60m, amo: 2712m, professional: 30000m),
            Year(Staff("002", "Idrissi", "Omar", "111111111", "AB123456"), ContractType.Intern, 24000m, 24000m, 20000m, 0m, 120m, exempt: 1000m),
            Year(Staff("003", "Tazi", "Nadia", null, "C123456"), ContractType.Occasional, 5000m, 5000m, 5000m, 1500m, 10m),
            // Parti sans rien toucher : pas de ligne.
            Year(Staff("004", "Fassi", "Rachid", "222222222", "D123456"), ContractType.Permanent, 0m, 0m, 0m, 0m, 0m),
        };

        // The commune code goes in through DeclarationCompany. With daysPerMonth set to 26, the
        // declared period is capped at 12 × 26.
        var (declaration, errors) = IncomeTaxDeclarationBuilder.Build(new DeclarationCompany(company, "141.01.03"), exercice, years,
            new Dictionary<Guid, Earning>(), daysPerMonth: 26m);
        // ToXml returns a string, which is parsed again so the test can read elements by name.
        var xml = XDocument.Parse(IncomeTaxDeclarationBuilder.ToXml(declaration)).Root!;
        // If an element is missing, Value fails with a NullReferenceException rather than an
        // assertion message.
        string Value(XElement parent, string name) => parent.Element(name)!.Value;

        // The four contracts produce no errors.
        Assert.Empty(errors);
        Assert.Equal("TraitementEtSalaire", xml.Name.LocalName);
        Assert.Equal("12345678", Value(xml, "identifiantFiscal"));
        Assert.Equal("2025-01-01", Value(xml, "exerciceFiscalDu"));
        Assert.Equal("2025", Value(xml, "annee"));
        Assert.Equal("141.01.03", xml.Element("commune")!.Element("code")!.Value);

        // The list holds a single permanent entry, although two permanent years were given,
        // because Fassi was paid nothing.
        var permanent = Assert.Single(xml.Element("listPersonnelPermanent")!.Elements());
        Assert.Equal("001", Value(permanent, "numMatricule"));
        Assert.Equal("312", Value(permanent, "periode"));                       // 330 jours plafonnés à 12 × 26
        Assert.Equal("84062.4", Value(permanent, "mtRevenuNetImposable"));
        Assert.Equal("35937.6", Value(permanent, "mtTotalDeduction"));          // 120 000 − 84 062,40
        Assert.Equal("5937.6", Value(permanent, "mtAutresRetenues"));           // CNSS 3225,60 + AMO 2712
        Assert.Equal("TPP.25.2009", permanent.Element("refTaux")!.Element("code")!.Value);
        // The code "M" comes from the MaritalStatus.Married that Year gives every employee.
        Assert.Equal("M", permanent.Element("refSituationFamiliale")!.Element("code")!.Value);
        Assert.Single(xml.Element("listStagiaires")!.Elements());
        Assert.Single(xml.Element("listPersonnelOccasionnel")!.Elements());

        // Effectif 1 + 1 + 1 ; montants : permanent 120 000, occasionnel 5000, stagiaire net 20 000 + indemnités 1000.
        Assert.Equal("3", Value(xml, "effectifTotal"));
        // The permanent tax total is Ahmed's 6218.76 alone, since Fassi's tax is 0.
        Assert.Equal("6218.76", Value(xml, "totalMtIrPrelevePP"));
        Assert.Equal("1500", Value(xml, "totalIrPrelevePO"));
        Assert.Equal("21000", Value(xml, "montantStagiaire"));
        // The total paid is 120 000 + 5000 + 21 000 = 146 000.
        Assert.Equal("146000", Value(xml, "totalSommePayeRTS"));
    }
}
