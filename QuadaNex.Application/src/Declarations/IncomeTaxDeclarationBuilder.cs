using System.Xml.Serialization;
using QuadaNex.Application.Declarations.IncomeTax9421;
using QuadaNex.Application.Dto;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;

namespace QuadaNex.Application.Declarations;

/// <summary>
/// Constructs the Traitement-et-Salaire declaration (IS Article 9-421) of a financial year.
/// </summary>
/// <remarks>
/// <para>
/// The declaration is the yearly summary-declaration the Moroccan DGI requires, filed for the
/// financial year as a whole.
/// </para>
/// <para>
/// Every <see cref="DeclarationErrorDto"/> returned by a Build overload carries the employee number
/// — the source key. Errors on the company itself carry "Dossier"; in <see cref="Beneficiaries"/>
/// a plan or grant whose employee no longer exists carries an em-dash.
/// </para>
/// </remarks>
public static class IncomeTaxDeclarationBuilder
{
    /// <summary>
    /// The months in a fiscal year — the basis for a full year's paid days.
    /// </summary>
    private const int MonthsPerYear = 12;

    /// <summary>
    /// The DGI code of the professional-expense rate the payroll module used.
    /// An unlisted rate falls back to the 20 % code.
    /// </summary>
    private static readonly Dictionary<decimal, string> RateCodes = new()
    {
        [40m] = "TPP.40.2009",
        [45m] = "TPP.45.2009",
        [35m] = "TPP.35.2009",
        [25m] = "TPP.25.2009",
        [20m] = "TPP.20.2009",
        [50m] = "TAS.50.2020",
        [90m] = "TAS.90.2021"
    };

    /// <summary>Builds the declaration and reports how complete it is.</summary>
    public static (TraitementEtSalaire Declaration, IReadOnlyList<DeclarationErrorDto> Errors) Build(
        DeclarationCompany company,
        ExerciceDto exercice,
        IReadOnlyList<EmployeeYear> years,
        IReadOnlyDictionary<Guid, Earning> earnings,
        decimal daysPerMonth,
        IReadOnlyList<IncomeTaxPayment>? payments = null,
        ExerciceBeneficiaries? beneficiaries = null,
        IReadOnlyDictionary<Guid, Employee>? staff = null,
        IReadOnlyDictionary<Guid, string>? municipalityCodes = null)
    {
        var errors = new List<DeclarationErrorDto>();
        var t = Identify(company, exercice, errors);

        // A full year's paid days: the ceiling of a permanent employee's declared period.
        var fullYearDays = MonthsPerYear * daysPerMonth;

        // Rows come out sorted by employee number, ignoring case, so the same data always gives
        // the same row order in the XML. Contract types not listed in the switch are dropped
        // without an error.
        foreach (var y in years.OrderBy(y => y.Employee.Number, StringComparer.OrdinalIgnoreCase))
        {
            switch (y.Contract)
            {
                case ContractType.Permanent:
                case ContractType.IncomeTaxExempt:
                case ContractType.Exempt:
                    // A permanent or exempt employee with nothing in the net
                    // taxable, the taxable gross or the base salary is left out entirely. That
                    // means no row, no count in the header and no missing-data errors. The other
                    // contract types are always declared, even when every amount is zero.
                    if (y.NetTaxable + y.TaxableGross + y.BaseSalary <= 0m)
                        continue; // left during the year, paid nothing
                    t.listPersonnelPermanent.Add(Permanent(y, earnings, fullYearDays, errors));
                    break;
                case ContractType.Intern:
                    t.listStagiaires.Add(Intern(y, errors));
                    break;
                case ContractType.Occasional:
                case ContractType.TemporaryTeacher:
                    t.listPersonnelOccasionnel.Add(Occasional(y, errors));
                    break;
                case ContractType.PhdStudent:
                    t.listDoctorants.Add(Doctoral(y, errors));
                    break;
                case ContractType.Tahfiz:
                    t.listPersonnelExonere.Add(Tahfiz(y, errors));
                    break;
                case ContractType.AnapecI:
                case ContractType.AnapecII:
                case ContractType.AnapecIII:
                case ContractType.Idmaj:
                    t.listPersonnelExonere5725.Add(Anapec(y, errors));
                    break;
            }
        }

        // Every month with a payment gets one row, in month order, and a year with no payments
        // yields an empty list rather than a failure. Only the month total goes through R; each
        // detail amount is the payment's value converted to double as it stands.
        Payments(t, exercice, payments ?? Array.Empty<IncomeTaxPayment>());
        // Beneficiaries are declared only when they are passed in. A missing staff or municipality
        // map behaves as an empty one. With an empty staff map, every plan and every grant becomes
        // an error instead of a row.
        if (beneficiaries is not null)
            Beneficiaries(t, beneficiaries, staff ?? new Dictionary<Guid, Employee>(), municipalityCodes ?? new Dictionary<Guid, string>(), errors);

        // The totals are worked out only after every row is in place, because they read the
        // finished lists, the savings plans included.
        Total(t);

        return (t, errors);
    }

    /// <summary>The income-tax payments grouped by the month they pay: <c>mois</c> is the DGI month.</summary>
    private static void Payments(TraitementEtSalaire t, ExerciceDto exercice, IReadOnlyList<IncomeTaxPayment> payments)
    {
        // Several payments in one month share one row: the total is their sum, and the
        // last-payment date is the latest of their dates. For example, 1,200.00 and 300.50 paid
        // for month 3 give one row for month 3 with a total of 1,500.50.
        foreach (var month in payments.GroupBy(p => p.Month).OrderBy(g => g.Key))
        {
            t.listVersements.Add(new VersementTraitementSalaire
            {
                mois = month.Key,
                totalVersement = R((double)month.Sum(p => p.Total)),
                dateDerniereVersment = month.Max(p => p.PaymentDate),
                listDetailPaiement = month
                    .OrderBy(p => p.PaymentDate)
                    .Select(p => new DetailPaiementTraitementSalaire
                    {
                        reference = $"IR {p.Month:00}/{exercice.EndDate.Year}",
                        totalVerse = (double)p.Total,
                        principal = (double)p.Principal,
                        penalite = (double)p.Penalty,
                        majorations = (double)p.Surcharge,
                        dateVersement = p.PaymentDate,
                        refMoyenPaiement = new RefMoyenPaiement { code = MethodCode(p.Method) },
                        numQuittance = p.ReceiptNumber ?? string.Empty
                    })
                    .ToList()
            });
        }
    }

    /// <summary>
    /// The beneficiaries of the savings plans and the stock-option grants, and the municipality of each plan holder.
    /// </summary>
    /// <remarks>
    /// A plan or a grant naming an employee who no longer exists yields an error rather than a row;
    /// an identity absent from both CIN and residence card is reported.
    /// </remarks>
    private static void Beneficiaries(
        TraitementEtSalaire t,
        ExerciceBeneficiaries beneficiaries,
        IReadOnlyDictionary<Guid, Employee> staff,
        IReadOnlyDictionary<Guid, string> municipalityCodes,
        List<DeclarationErrorDto> errors)
    {
        foreach (var p in beneficiaries.Plans)
        {
            // A plan whose employee is missing has no employee number to report, so the error
            // carries the em-dash key.
            if (!staff.TryGetValue(p.EmployeeId, out var e))
            {
                errors.Add(new DeclarationErrorDto("—", "Plan d'épargne", "Un salarié du plan d'épargne n'existe plus."));
                continue;
            }
            CheckIdentity(e, "Plan d'épargne", errors);
            t.listBeneficiairesPlanEpargne.Add(new BeneficiairePlanEpargne
            {
                prenom = e.FirstName,
                nom = e.LastName,
                adressePersonnelle = AddressOf(e),
                numCNI = e.NationalId ?? string.Empty,
                numCE = e.ResidencePermit ?? string.Empty,
                commune = e.Address?.MunicipalityId is { } municipality && municipalityCodes.TryGetValue(municipality, out var code)
                    ? new Commune { code = code }
                    : null,
                numPlan = p.PlanNumber,
                duree = p.DurationYears,
                dateOuverture = p.OpeningDate,
                mtAbondement = (double)p.Contribution,
                mtAnuuelRevenuSalarial = (double)p.AnnualSalaryIncome
            });
        }

        foreach (var g in beneficiaries.StockOptions)
        {
            // A grant whose employee is missing is reported the same way as a plan, with the
            // em-dash key.
            if (!staff.TryGetValue(g.EmployeeId, out var e))
            {
                errors.Add(new DeclarationErrorDto("—", "Stock-options", "Un salarié des stock-options n'existe plus."));
                continue;
            }
            CheckIdentity(e, "Stock-options", errors);
            t.listBeneficiaires.Add(new Beneficiaire
            {
                prenom = e.FirstName,
                nom = e.LastName,
                adressePersonnelle = AddressOf(e),
                numCNI = e.NationalId ?? string.Empty,
                numCE = e.ResidencePermit ?? string.Empty,
                numCNSS = e.CnssNumber ?? string.Empty,
                ifu = e.TaxId ?? string.Empty,
                organisme = g.Organization,
                nbrActionsAcquises = g.AcquiredShares,
                nbrActionsDistribuees = g.DistributedShares,
                prixAcquisition = (double)g.BuyingPrice,
                valeurActionAttribution = (double)g.GrantedShareValue,
                valeurActionLeveeOption = (double)g.ExercisedShareValue,
                mtAbondement = (double)g.Contribution,
                nbrActionsCedees = g.SoldShares,
                complementSalaire = (double)g.SalarySupplement,
                dateAttribution = g.GrantDate,
                dateLeveOption = g.ExerciseDate ?? default,
                dateCession = g.TransferDate ?? default
            });
        }
    }

    /// <summary>Flags a person the schema has no way to identify.</summary>
    private static void CheckIdentity(Employee e, string where, List<DeclarationErrorDto> errors)
    {
        // A person passes this check when either the CIN or the residence card is present. Only
        // when both are blank is an error raised.
        if (string.IsNullOrWhiteSpace(e.NationalId) && string.IsNullOrWhiteSpace(e.ResidencePermit))
            errors.Add(new DeclarationErrorDto(e.Number, e.FullName, where + " : ni CIN ni carte de séjour n'est renseigné."));
    }

    /// <summary>The DGI payment-method code: ES, SIR or CH, the only three the schema lists.</summary>
    private static string MethodCode(PaymentMethod method) => method switch
    {
        PaymentMethod.Cash => "ES",
        PaymentMethod.Transfer => "SIR",
        _ => "CH"
    };

    /// <summary>Serialises the declaration as the UTF-8 XML file the DGI portal accepts.</summary>
    public static string ToXml(TraitementEtSalaire declaration)
    {
        using var writer = new Utf8StringWriter();
        // The writer reports UTF-8, so the XML declaration the serializer writes names UTF-8.
        new XmlSerializer(typeof(TraitementEtSalaire)).Serialize(writer, declaration);
        return writer.ToString();
    }

    /// <summary>Fills the taxpayer block from the company record and its declaration settings.</summary>
    private static TraitementEtSalaire Identify(DeclarationCompany c, ExerciceDto exercice, List<DeclarationErrorDto> errors)
    {
        var company = c.Company;
        // A missing company tax identifier or municipality code is reported, but the declaration
        // is still built, using empty values.
        if (string.IsNullOrWhiteSpace(company.IfNumber))
            errors.Add(new DeclarationErrorDto("Dossier", company.Name, "L'identifiant fiscal du dossier est obligatoire (Dossier › Fiche société)."));
        if (string.IsNullOrWhiteSpace(c.MunicipalityCode))
            errors.Add(new DeclarationErrorDto("Dossier", company.Name, "La commune du dossier, ou son code, n'est pas renseignée (Dossier › Fiche société)."));
        return new TraitementEtSalaire
        {
            nom = string.Empty,
            prenom = string.Empty,
            raisonSociale = company.Name,
            identifiantTP = company.TpNumber ?? string.Empty,
            referenceDeclaration = string.Empty,
            identifiantFiscal = company.IfNumber ?? string.Empty,
            exerciceFiscalDu = exercice.StartDate,
            exerciceFiscalAu = exercice.EndDate,
            annee = exercice.EndDate.Year,
            adresse = $"{company.Address?.Line1} {company.Address?.Line2}".Trim(),
            commune = new Commune { code = c.MunicipalityCode! },
            numeroCIN = string.Empty,
            numeroCE = string.Empty,
            numeroCNSS = company.CnssNumber ?? string.Empty,
            numeroRC = company.RcNumber ?? string.Empty,
            numeroTelephone = company.Phone ?? string.Empty,
            numeroFax = company.Fax ?? string.Empty,
            email = company.Email ?? string.Empty
        };
    }

    /// <summary>A permanent staff member — net salary, declared in full with his earnings and deductions.</summary>
    private static PersonnelPermanent Permanent(EmployeeYear y, IReadOnlyDictionary<Guid, Earning> earnings, decimal fullYearDays, List<DeclarationErrorDto> errors)
    {
        var e = y.Employee;
        // Zero-valued exempt earnings are dropped, so they add nothing to the exempt total and
        // never need an EDI code.
        var exempt = y.ExemptAmounts.Where(x => x.Value != 0m).ToList();
        var p = new PersonnelPermanent
        {
            numMatricule = e.Number,
            nom = e.LastName,
            prenom = e.FirstName,
            adressePersonnelle = AddressOf(e),
            numCNI = e.NationalId ?? string.Empty,
            numCE = e.ResidencePermit ?? string.Empty,
            numPPR = e.PprNumber ?? string.Empty,
            numCNSS = e.CnssNumber ?? string.Empty,
            ifu = e.TaxId ?? string.Empty,
            refSituationFamiliale = new RefSituationFamiliale { code = FamilyCode(y.MaritalStatus) },
            casSportif = false,
            nbrReductions = y.Dependants,
            // The declared period never exceeds a full year's days.
            periode = (int)Math.Min(y.PaidDays, fullYearDays),
            mtRevenuNetImposable = Round(y.NetTaxable),
            mtBrutTraitementSalaire = Round(y.GrossSalary),
            salaireBaseAnnuel = Round(y.BaseSalary),
            // The declared deduction is the taxable gross less the net taxable, never below zero.
            mtTotalDeduction = Round(Math.Max(0, y.TaxableGross - y.NetTaxable)),
            mtAvantages = 0,
            mtExonere = Round(exempt.Sum(x => x.Value)),
            mtRevenuBrutImposable = Round(y.TaxableGross),
            refTaux = new RefTaux { code = RateCode(y.ProfessionalExpenseRate) },
            mtFraisProfess = Round(y.ProfessionalExpenses),
            mtCotisationAssur = Round(y.RetirementFunds),
            // The payslip's other deductions — social security, health insurance and other funds.
            mtAutresRetenues = Round(y.Cnss + y.Amo + y.OtherFunds),
            irPreleve = Round(y.IncomeTax),
            mtEcheances = Round(y.HomeLoan),
            listElementsExonere = new List<ElementExonerePP>()
        };
        CheckBase(p, e.Number, errors);
        CheckCnss(p.numCNSS, e.Number, p.nom, p.prenom, errors);
        foreach (var (earning, amount) in exempt)
        {
            // An earning missing from the map, or one with no EDI code, is still declared with its
            // amount and a null code. Each such earning also adds its own error.
            var element = earnings.GetValueOrDefault(earning);
            // The error names the earning by its label, or by "inconnue" when the earning itself
            // is unknown.
            if (string.IsNullOrWhiteSpace(element?.EdiCode))
                errors.Add(new DeclarationErrorDto(e.Number, $"{p.nom} {p.prenom}", "Le code EDI n'est pas défini pour l'indemnité : " + (element?.Label ?? "inconnue") + " (Paramétrage › Indemnités et primes)."));
            p.listElementsExonere.Add(new ElementExonerePP
            {
                montantExonere = Round(amount),
                refNatureElementExonere = new RefNatureElementExonere { code = element?.EdiCode }
            });
        }
        return p;
    }

    /// <summary>An intern (stagiaire) — declared with the days paid.</summary>
    private static Stagiaire Intern(EmployeeYear y, List<DeclarationErrorDto> errors)
    {
        var e = y.Employee;
        var s = new Stagiaire
        {
            nom = e.LastName,
            prenom = e.FirstName,
            adressePersonnelle = AddressOf(e),
            numCNI = e.NationalId ?? string.Empty,
            numCE = e.ResidencePermit ?? string.Empty,
            numCNSS = e.CnssNumber ?? string.Empty,
            ifu = e.TaxId ?? string.Empty,
            mtBrutTraitementSalaire = Round(y.GrossSalary),
            mtBrutIndemnites = Round(y.ExemptAmounts.Values.Sum()),
            mtRetenues = Round(Math.Max(0, y.TaxableGross - y.NetTaxable)),
            mtRevenuNetImposable = Round(y.NetTaxable),
            periode = (int)y.PaidDays
        };
        CheckBase(s, e.Number, errors);
        CheckCnss(s.numCNSS, e.Number, s.nom, s.prenom, errors);
        return s;
    }

    /// <summary>A casual payee (per diem / invoice) — gross fees, one withheld amount.</summary>
    private static PersonnelOccasionnel Occasional(EmployeeYear y, List<DeclarationErrorDto> errors)
    {
        var e = y.Employee;
        var p = new PersonnelOccasionnel
        {
            prenom = e.FirstName,
            nom = e.LastName,
            ifu = e.TaxId ?? string.Empty,
            adressePersonnelle = AddressOf(e),
            numCNI = e.NationalId ?? string.Empty,
            numCE = e.ResidencePermit ?? string.Empty,
            irPreleve = Round(y.IncomeTax),
            mtBrutSommes = Round(y.GrossSalary),
            profession = e.JobTitle ?? string.Empty
        };
        CheckBase(p, e.Number, errors);
        return p;
    }

    /// <summary>A doctoral student — gross allowances only, no family situation.</summary>
    private static Doctorant Doctoral(EmployeeYear y, List<DeclarationErrorDto> errors)
    {
        var e = y.Employee;
        var d = new Doctorant
        {
            prenom = e.FirstName,
            nom = e.LastName,
            numCNI = e.NationalId ?? string.Empty,
            numCE = e.ResidencePermit ?? string.Empty,
            adressePersonnelle = AddressOf(e),
            mtBrutIndemnites = Round(y.GrossSalary)
        };
        CheckBase(d, e.Number, errors);
        return d;
    }

    /// <summary>A Hafiz — exempted, with the professional-expense allowance declared apart.</summary>
    private static PersonnelExonere Tahfiz(EmployeeYear y, List<DeclarationErrorDto> errors)
    {
        var e = y.Employee;
        var p = new PersonnelExonere
        {
            nom = e.LastName,
            prenom = e.FirstName,
            adressePersonnelle = AddressOf(e),
            numCNI = e.NationalId ?? string.Empty,
            numCE = e.ResidencePermit ?? string.Empty,
            numCNSS = e.CnssNumber ?? string.Empty,
            ifu = e.TaxId ?? string.Empty,
            mtBrutTraitementSalaire = Round(y.GrossSalary),
            mtRevenuBrutImposable = Round(y.TaxableGross),
            mtIndemniteFraisPro = Round(y.ExemptAmounts.Values.Sum()),
            mtRetenuesOperees = Round(Math.Max(0, y.TaxableGross - y.NetTaxable)),
            mtRevenuNetImposable = Round(y.NetTaxable),
            dateRecrutement = e.HireDate,
            periode = (int)y.PaidDays,
            mtIndemniteArgentNature = 0
        };
        CheckBase(p, e.Number, errors);
        CheckCnss(p.numCNSS, e.Number, p.nom, p.prenom, errors);
        return p;
    }

    /// <summary>An ANAPEC or Timeris beneficiary — the tax exemption proper.</summary>
    private static PersonnelExonere5725 Anapec(EmployeeYear y, List<DeclarationErrorDto> errors)
    {
        var e = y.Employee;
        var p = new PersonnelExonere5725
        {
            nom = e.LastName,
            prenom = e.FirstName,
            adressePersonnelle = AddressOf(e),
            numCNI = e.NationalId ?? string.Empty,
            numCE = e.ResidencePermit ?? string.Empty,
            numCNSS = e.CnssNumber ?? string.Empty,
            ifu = e.TaxId ?? string.Empty,
            mtBrutTraitementSalaire = Round(y.GrossSalary),
            mtIndemniteFraisPro = Round(y.ExemptAmounts.Values.Sum()),
            dateRecrutement = e.HireDate,
            dateNaissance = e.BirthDate ?? default,
            mtIndemniteArgentNature = 0,
            mtRevenuBrutImposable = Round(y.TaxableGross),
            mtRetenuesOperees = Round(Math.Max(0, y.TaxableGross - y.NetTaxable)),
            mtRevenuNetImposable = Round(y.NetTaxable),
            datePerteEmploi = e.HireDate,
            periode = (int)y.PaidDays
        };
        CheckBase(p, e.Number, errors);
        CheckCnss(p.numCNSS, e.Number, p.nom, p.prenom, errors);
        if (e.BirthDate is null)
            errors.Add(new DeclarationErrorDto(e.Number, p.nom + " " + p.prenom, "La date de naissance n'est pas renseignée."));
        return p;
    }

    /// <summary>Fills the header counts and the grand totals from the rows.</summary>
    private static void Total(TraitementEtSalaire t)
    {
        // Hafiz and ANAPEC or Timeris rows count as permanent staff in the header, and their gross
        // salaries are added into the permanent amount below. Their taxable and tax totals,
        // however, stay out of the permanent totals.
        t.nbrPersoPermanent = t.listPersonnelPermanent.Count + t.listPersonnelExonere.Count + t.listPersonnelExonere5725.Count;
        t.nbrStagiaires = t.listStagiaires.Count;
        t.nbrPersoOccasionnel = t.listPersonnelOccasionnel.Count;
        // Each total adds up amounts that are already rounded and then rounds again to two
        // decimals. This brings back to cents the small drift that comes from adding doubles.
        t.totalIrPrelevePO = R(t.listPersonnelOccasionnel.Sum(a => a.irPreleve));
        t.totalMtIrPrelevePP = R(t.listPersonnelPermanent.Sum(a => a.irPreleve));
        t.totalMtRevenuBrutImposablePP = R(t.listPersonnelPermanent.Sum(a => a.mtRevenuBrutImposable));
        t.totalMtRevenuNetImposablePP = R(t.listPersonnelPermanent.Sum(a => a.mtRevenuNetImposable));
        t.totalMtTotalDeductionPP = R(t.listPersonnelPermanent.Sum(a => a.mtTotalDeduction));
        t.totalMtBrutSommesPO = R(t.listPersonnelOccasionnel.Sum(a => a.mtBrutSommes));
        t.totalMtBrutTraitSalaireSTG = R(t.listStagiaires.Sum(a => a.mtBrutTraitementSalaire));
        t.totalMtBrutIndemnitesSTG = R(t.listStagiaires.Sum(a => a.mtBrutIndemnites));
        t.totalMtRetenuesSTG = R(t.listStagiaires.Sum(a => a.mtRetenues));
        t.totalMtRevenuNetImpSTG = R(t.listStagiaires.Sum(a => a.mtRevenuNetImposable));

        t.montantPermanent = R(t.listPersonnelPermanent.Sum(a => a.mtBrutTraitementSalaire)
            + t.listPersonnelExonere.Sum(a => a.mtBrutTraitementSalaire)
            + t.listPersonnelExonere5725.Sum(a => a.mtBrutTraitementSalaire));
        t.montantOccasionnel = R(t.listPersonnelOccasionnel.Sum(a => a.mtBrutSommes));
        // The intern amount is the net taxable plus the allowances, not the gross salary.
        t.montantStagiaire = R(t.listStagiaires.Sum(a => a.mtRevenuNetImposable + a.mtBrutIndemnites));
        t.totalSommePayeRTS = R(t.montantPermanent + t.montantOccasionnel + t.montantStagiaire);
        // The head count adds the occasional, permanent (exempt rows included) and intern counts.
        // Doctoral students are in neither the counts nor the amounts.
        t.effectifTotal = t.nbrPersoOccasionnel + t.nbrPersoPermanent + t.nbrStagiaires;

        t.totalMtIndemniteFraisProPE5725 = R(t.listPersonnelExonere5725.Sum(a => a.mtIndemniteFraisPro));
        t.totalMtRevenuBrutImposablePE5725 = R(t.listPersonnelExonere5725.Sum(a => a.mtRevenuBrutImposable));
        t.totalMtRetenuesOpereesPE5725 = R(t.listPersonnelExonere5725.Sum(a => a.mtRetenuesOperees));
        t.totalMtRevenuNetImposablePE5725 = R(t.listPersonnelExonere5725.Sum(a => a.mtRevenuNetImposable));

        t.totalmtAbondement = R(t.listBeneficiairesPlanEpargne.Sum(a => a.mtAbondement));
        t.totalmtAnuuelRevenuSalarial = R(t.listBeneficiairesPlanEpargne.Sum(a => a.mtAnuuelRevenuSalarial));
    }

    /// <summary>Flags a row's mandatory employee identity fields — CIN and address.</summary>
    private static void CheckBase(IControlBase person, string number, List<DeclarationErrorDto> errors)
    {
        // Only the CIN is checked here. A row with just a residence card is still flagged, which
        // differs from the plan and grant check.
        if (string.IsNullOrWhiteSpace(person.numCNI))
            errors.Add(new DeclarationErrorDto(number, person.nom + " " + person.prenom, "Le numéro de la carte nationale n'est pas renseigné."));
        if (string.IsNullOrWhiteSpace(person.adressePersonnelle))
            errors.Add(new DeclarationErrorDto(number, person.nom + " " + person.prenom, "L'adresse n'est pas renseignée."));
    }

    /// <summary>Flags a missing CNSS number on every row that carries one.</summary>
    private static void CheckCnss(string cnss, string number, string lastName, string firstName, List<DeclarationErrorDto> errors)
    {
        // Occasional and doctoral rows carry no CNSS number, so they never reach this check.
        if (string.IsNullOrWhiteSpace(cnss))
            errors.Add(new DeclarationErrorDto(number, lastName + " " + firstName, "Le numéro de la C.N.S.S n'est pas renseigné."));
    }

    /// <summary>The employee's address as one free-text line.</summary>
    private static string AddressOf(Employee e) => e.Address is { } a ? $"{a.Line1} {a.Line2}".Trim() : string.Empty;

    /// <summary>The family-situation code the DGI list uses: C, M, D or V.</summary>
    private static string FamilyCode(MaritalStatus? status) => status switch
    {
        MaritalStatus.Married => "M",
        MaritalStatus.Widowed => "V",
        MaritalStatus.Divorced => "D",
        _ => "C"
    };

    /// <summary>The DGI rate code for a staff member; an unlisted rate gets the 20 % code.</summary>
    private static string RateCode(decimal rate) => RateCodes.GetValueOrDefault(rate, "TPP.20.2009");

    /// <summary>Money rounded by the payroll's own rule, as a double.</summary>
    private static double Round(decimal value) => (double)Money.Round(value);

    /// <summary>
    /// Rounds to cents with halves going away from zero. For example, 10.005 becomes 10.01 and
    /// -10.005 becomes -10.01. Because the value is a double, a value whose stored binary form
    /// falls just below the midpoint can still round down.
    /// </summary>
    private static double R(double value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

    /// <summary>A <see cref="StringWriter"/> naming its encoding UTF-8, matching the XML declaration.</summary>
    private sealed class Utf8StringWriter : StringWriter
    {
        /// <summary>Creates the writer.</summary>
        public Utf8StringWriter() : base(System.Globalization.CultureInfo.InvariantCulture) { }

        /// <inheritdoc />
        public override System.Text.Encoding Encoding => new System.Text.UTF8Encoding(false);
    }
}
