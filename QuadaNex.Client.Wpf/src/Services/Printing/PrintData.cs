/*
 * Turns company, employee and payslip data into flat string-keyed dictionaries that print
 * templates read by fixed keys. Company and Employee return new dictionaries, while the report
 * methods fill a dictionary the caller passes in. The payslip methods and the journal, salary
 * state and payroll book keep only payslips that have a computed Result, sorted by employee number
 * without regard to case. Shared helpers (Line, BlankLine, Address and the deduction sums) keep
 * the columns and totals the same from one report to the next. Empty cells are stored as null
 * rather than 0, so the template prints nothing there.
 */
using Smartmill.Sdk.Core.Util;
using QuadaNex.Application.Dto;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Client.Wpf.Services.Printing;

/// <summary>
/// Les dictionnaires aplatis qui alimentent les modèles : ce que le code métier sait,
/// le modèle le sait aussi, par les mêmes clés.
/// </summary>
internal static class PrintData
{
    /// <summary>
    /// Nombre de lignes que dessine le bulletin. En dessous, des lignes blanches gardent
    /// le cadre rempli quel que soit le salarié.
    /// </summary>
    internal const int PayslipRows = 32;

    /// <summary>
    /// Builds the employer header. RC, IF, TP and CNSS fall back to the same label in the payroll
    /// identifier list when their dedicated field is null. ICE has no such fallback.
    /// </summary>
    public static Dictionary<string, object> Company(CompanyDto? company)
    {
        if (company is null)
        {
            // With no company, the templates get no keys at all rather than keys holding null.
            return [];
        }

        // Each mention is null when its value is blank, and the join below drops those. The
        // mentions read only the dedicated fields, so a number found only in the identifier list
        // shows under its own key but not in MentionsLegales. Capital uses the N2 format, which
        // gives two decimals in the current culture.
        string?[] mentions =
        [
            Mention("Capital", company.Capital?.ToString("N2")),
            Mention("RC", company.RcNumber),
            Mention("IF", company.IfNumber),
            Mention("TP", company.TpNumber),
            Mention("CNSS", company.CnssNumber),
            Mention("ICE", company.IceNumber)
        ];

        // Cimr has no dedicated field. It is the first identifier labelled CIMR, in any case, and
        // it is null when Payroll is null or no label matches.
        return new Dictionary<string, object>
        {
            ["Nom"] = company.Name,
            ["Code"] = company.Code,
            // On ne compte pas sur un champ dédié : les identifiants légaux vivent aussi
            // dans la liste libre de la fiche, là où la CIMR et les autres viennent d'être
            // saisis — c'est donc là, et nulle part ailleurs, que l'imprimé les trouve.
            ["Ice"] = company.IceNumber,
            ["Rc"] = company.RcNumber ?? Identifier(company, "RC"),
            ["If"] = company.IfNumber ?? Identifier(company, "IF"),
            ["Tp"] = company.TpNumber ?? Identifier(company, "TP"),
            ["Cnss"] = company.CnssNumber ?? Identifier(company, "CNSS"),
            ["Capital"] = company.Capital,
            ["Telephone"] = company.Phone,
            ["Mobile"] = company.Mobile,
            ["Fax"] = company.Fax,
            ["Email"] = company.Email,
            ["Logo"] = company.LogoPath,
            ["Adresse"] = Address(company.Address),
            ["Ville"] = company.Address?.City,
            ["Banque"] = company.BankAccount?.BankName,
            ["Rib"] = company.BankAccount?.AccountNumber,
            ["Activite"] = company.Payroll?.Activity,
            ["VilleRc"] = company.Payroll?.RcCity,
            ["Signataire"] = company.Payroll?.SignatoryName,
            ["FonctionSignataire"] = company.Payroll?.SignatoryTitle,
            ["Cimr"] = company.Payroll?.OtherIdentifiers
                .FirstOrDefault(i => string.Equals(i.Label, "CIMR", StringComparison.OrdinalIgnoreCase))?.Number,
            ["MentionsLegales"] = string.Join(" – ", mentions.Where(m => m is not null))
        };
    }

    /// <summary>
    /// Builds the employee header. The contract label is filled only when a contract type is
    /// passed.
    /// </summary>
    public static Dictionary<string, object> Employee(EmployeeDto employee, ContractType? contract)
    {
        // SituationFamiliale and PersonnesACharge both read the last entry of Families. With no
        // entry, the status is null and the dependant count is 0.
        return new Dictionary<string, object>
        {
            ["Matricule"] = employee.Number,
            ["Nom"] = employee.LastName,
            ["Prenom"] = employee.FirstName,
            ["NomComplet"] = employee.FullName,
            ["Cin"] = employee.NationalId,
            ["Cnss"] = employee.CnssNumber,
            ["DateEntree"] = employee.HireDate,
            ["DateNaissance"] = employee.BirthDate,
            ["Fonction"] = employee.JobTitle,
            ["Service"] = employee.Department,
            ["Adresse"] = Address(employee.Address),
            ["Contrat"] = contract is { } type ? Texts.Label(type) : null,
            ["SituationFamiliale"] = employee.Families.LastOrDefault() is { } family
                ? Texts.Label(family.MaritalStatus) : null,
            ["PersonnesACharge"] = employee.Families.LastOrDefault()?.Dependants ?? 0,
            ["Rib"] = employee.BankAccount?.AccountNumber,
            ["Banque"] = employee.BankAccount?.BankName,
            ["Cimr"] = OtherIdentifier(employee, "CIMR"),
            ["CaisseComplementaire"] = OtherIdentifier(employee, "Caisse complémentaire"),
            ["Mutuelle"] = OtherIdentifier(employee, "Mutuelle")
        };
    }

    /// <summary>
    /// Returns the Number of the first identifier whose label matches without regard to case. It
    /// returns null when the list is null or no label matches.
    /// </summary>
    private static string? OtherIdentifier(EmployeeDto employee, string label)
    {
        return employee.OtherIdentifiers?
            .FirstOrDefault(i => string.Equals(i.Label, label, StringComparison.OrdinalIgnoreCase))?.Number;
    }

    /// <summary>
    /// Fills the Bulletin, Lignes, Totaux, Cumuls and Conges keys of the caller's dictionary for a
    /// single payslip. The payslip must already be computed.
    /// </summary>
    public static void Payslip(
        IDictionary<string, object?> data,
        PayslipDto payslip,
        string currency,
        PayslipStatementDto? statement = null)
    {
        // The exception is thrown before anything is written to data, so a failing call leaves the
        // dictionary untouched.
        var result = payslip.Result ?? throw new InvalidOperationException("Le bulletin n'est pas encore calculé.");

        // Both Draft and Calculated count as a draft for the template. ParametresAValider is true
        // only when the legal parameters used are still in Draft status.
        data["Bulletin"] = new Dictionary<string, object?>
        {
            ["Numero"] = payslip.Number,
            ["Periode"] = payslip.PeriodLabel,
            ["Statut"] = Texts.Label(payslip.Status),
            ["EstBrouillon"] = payslip.Status is PayslipStatus.Draft or PayslipStatus.Calculated,
            ["JoursPayes"] = result.PaidDays,
            ["ParametresAValider"] = payslip.LegalParametersStatus == ParameterStatus.Draft
        };

        // Le modèle dessine un cadre fixe : on le complète de lignes blanches.
        var lignes = result.Lines
            .Select(Line)
            .ToList();
        // Pads the list to PayslipRows: 20 computed lines get 12 blank ones. A payslip with more
        // than 32 lines adds no blank line and keeps all of its lines.
        while (lignes.Count < PayslipRows)
        {
            lignes.Add(BlankLine());
        }

        // The blank rows carry the same column keys as Line's rows, so every row in the list
        // exposes the same fields.
        data["Lignes"] = lignes;

        // Cotisations adds the CNSS, AMO and funds employee shares, the same sum as Contributions.
        // TotalRetenues adds the advance to TotalDeductions. The currency name is passed for both
        // unit arguments of the amount-in-words call, with centime and centimes as the subunit
        // words.
        data["Totaux"] = new Dictionary<string, object?>
        {
            ["Brut"] = result.GrossSalary,
            ["BrutImposable"] = result.TaxableGross,
            ["NetImposable"] = result.NetTaxable,
            ["FraisProfessionnels"] = result.ProfessionalExpenses,
            ["Cotisations"] = result.CnssEmployee + result.AmoEmployee + result.FundsEmployee,
            ["ImpotRevenu"] = result.IncomeTax,
            ["TotalRetenues"] = result.TotalDeductions + result.Advance,
            ["ChargesPatronales"] = result.EmployerContributions,
            ["Arrondi"] = result.Rounding,
            ["NetAPayer"] = result.NetSalary,
            ["EnLettres"] = AmountToWords.ToWords(result.NetSalary, currency, currency, "centime", "centimes")
        };

        // Les cumuls de l'exercice viennent du relevé ; à défaut, ceux du seul bulletin.
        var exercice = statement?.Exercice ?? PayslipTotalsDto.None.Add(result);
        // Without a statement, the year-to-date totals start from PayslipTotalsDto.None with this
        // payslip's result added.
        data["Cumuls"] = Totals(exercice);

        // Les congés viennent aussi du relevé ; sans lui, les cases restent vides.
        var conge = statement?.Leave;
        // Droits is the sum of carried-over and earned days: 3 carried over plus 12 earned gives
        // 15. With no statement, every value is null.
        data["Conges"] = new Dictionary<string, object?>
        {
            ["Reliquat"] = conge?.CarriedOver,
            ["Droits"] = conge is null ? null : conge.CarriedOver + conge.Earned,
            ["AcquisMois"] = conge?.EarnedInMonth,
            ["Acquis"] = conge?.Earned,
            ["PrisMois"] = conge?.TakenInMonth,
            ["Pris"] = conge?.Taken,
            ["Solde"] = conge?.Balance
        };
    }

    /// <summary>
    /// Flattens year-to-date totals. Cotisations uses the same three-part sum as the payslip
    /// totals, so the two blocks agree.
    /// </summary>
    private static Dictionary<string, object?> Totals(PayslipTotalsDto totals)
    {
        return new Dictionary<string, object?>
        {
            ["Bulletins"] = totals.Payslips,
            ["Jours"] = totals.PaidDays,
            ["SalaireBase"] = totals.BaseSalary,
            ["Brut"] = totals.GrossSalary,
            ["BrutImposable"] = totals.TaxableGross,
            ["Cnss"] = totals.CnssEmployee,
            ["Amo"] = totals.AmoEmployee,
            ["Cotisations"] = totals.CnssEmployee + totals.AmoEmployee + totals.FundsEmployee,
            ["FraisProfessionnels"] = totals.ProfessionalExpenses,
            ["NetImposable"] = totals.NetTaxable,
            ["ImpotRevenu"] = totals.IncomeTax,
            ["Net"] = totals.NetSalary,
            ["ChargesPatronales"] = totals.EmployerContributions
        };
    }

    /// <summary>
    /// Le journal des paies : ce que chacun a touché, et l'ensemble en bas.
    /// </summary>
    public static void PayrollJournal(
        IDictionary<string, object?> data,
        string periodLabel,
        IReadOnlyList<PayslipDto> payslips)
    {
        // Only computed payslips are kept, which is why the Result! accesses below cannot be null.
        // Ordinal case-insensitive sorting puts "10" before "9".
        var settled = payslips
            .Where(p => p.Result is not null)
            .OrderBy(p => p.EmployeeNumber, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // EstBrouillon is true as soon as one kept payslip is Draft or Calculated.
        data["Journal"] = new Dictionary<string, object?>
        {
            ["Periode"] = periodLabel,
            ["NombreBulletins"] = settled.Count,
            ["EstBrouillon"] = settled.Any(p => p.Status is PayslipStatus.Draft or PayslipStatus.Calculated)
        };

        // One row per employee. Autres holds the Css and advance, since contributions and income
        // tax have columns of their own.
        data["Salaries"] = settled.Select(p => new Dictionary<string, object?>
        {
            ["Matricule"] = p.EmployeeNumber,
            ["Nom"] = p.EmployeeName,
            ["Jours"] = p.Result!.PaidDays,
            ["Brut"] = p.Result.GrossSalary,
            ["Cotisations"] = Contributions(p.Result),
            ["ImpotRevenu"] = p.Result.IncomeTax,
            ["Autres"] = OtherDeductions(p.Result),
            ["Net"] = p.Result.NetSalary
        }).ToList();

        // The totals are summed again over the kept payslips with the same helpers as the rows, so
        // the footer matches the column sums. An empty period gives zeros.
        data["Totaux"] = new Dictionary<string, object?>
        {
            ["Brut"] = settled.Sum(p => p.Result!.GrossSalary),
            ["Cotisations"] = settled.Sum(p => Contributions(p.Result!)),
            ["ImpotRevenu"] = settled.Sum(p => p.Result!.IncomeTax),
            ["Autres"] = settled.Sum(p => OtherDeductions(p.Result!)),
            ["Net"] = settled.Sum(p => p.Result!.NetSalary),
            ["ChargesPatronales"] = settled.Sum(p => p.Result!.EmployerContributions)
        };
    }

    /// <summary>
    /// L'état des salaires : les composantes du brut et des retenues, salarié par salarié.
    /// </summary>
    public static void PayrollState(
        IDictionary<string, object?> data,
        string periodLabel,
        IReadOnlyList<PayslipDto> payslips)
    {
        // Same selection and order as the journal: only computed payslips, sorted by employee
        // number.
        var settled = payslips
            .Where(p => p.Result is not null)
            .OrderBy(p => p.EmployeeNumber, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // The header counts only the payslips kept above, not every payslip passed in.
        data["Etat"] = new Dictionary<string, object?>
        {
            ["Periode"] = periodLabel,
            ["NombreBulletins"] = settled.Count,
            ["EstBrouillon"] = settled.Any(p => p.Status is PayslipStatus.Draft or PayslipStatus.Calculated)
        };

        // CNSS and AMO get separate columns here. The funds employee share therefore goes into
        // Autres through StateOtherDeductions, so no deduction is left out.
        data["Salaries"] = settled.Select(p => new Dictionary<string, object?>
        {
            ["Matricule"] = p.EmployeeNumber,
            ["Nom"] = p.EmployeeName,
            ["Jours"] = p.Result!.PaidDays,
            ["Base"] = p.Result.BaseSalary,
            ["HeuresSup"] = p.Result.OvertimeAmount,
            ["Anciennete"] = p.Result.SeniorityAmount,
            ["Indemnites"] = p.Result.EarningsAmount,
            ["Brut"] = p.Result.GrossSalary,
            ["BrutImposable"] = p.Result.TaxableGross,
            ["Cnss"] = p.Result.CnssEmployee,
            ["Amo"] = p.Result.AmoEmployee,
            ["ImpotRevenu"] = p.Result.IncomeTax,
            ["Autres"] = StateOtherDeductions(p.Result),
            ["Net"] = p.Result.NetSalary
        }).ToList();

        // The Cotisations total includes the funds share, which the rows place under Autres. The
        // total therefore differs from the sum of the Cnss and Amo columns alone.
        data["Totaux"] = new Dictionary<string, object?>
        {
            ["Base"] = settled.Sum(p => p.Result!.BaseSalary),
            ["Brut"] = settled.Sum(p => p.Result!.GrossSalary),
            ["Cotisations"] = settled.Sum(p => p.Result!.CnssEmployee + p.Result.AmoEmployee + p.Result.FundsEmployee),
            ["ImpotRevenu"] = settled.Sum(p => p.Result!.IncomeTax),
            ["ChargesPatronales"] = settled.Sum(p => p.Result!.EmployerContributions),
            ["Net"] = settled.Sum(p => p.Result!.NetSalary)
        };
    }

    /// <summary>
    /// Le livre des paies : chaque rubrique de chaque salarié, avec ses bases et ses taux.
    /// Les cases d'une ligne sont laissées vides quand la rubrique ne les porte pas — un
    /// `null` dans le modèle, pas un `0`.
    /// </summary>
    public static void PayrollBook(
        IDictionary<string, object?> data,
        string periodLabel,
        IReadOnlyList<PayslipDto> payslips)
    {
        // Only computed payslips are kept, sorted by employee number, so each employee's block
        // appears in a stable order.
        var settled = payslips
            .Where(p => p.Result is not null)
            .OrderBy(p => p.EmployeeNumber, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // La période ne s'écrit sur la ligne de net que si le livre en couvre plusieurs.
        var rappelDistinct = settled.Select(p => p.PeriodId).Distinct().Count() > 1;

        // NombreBulletins counts payslips, not the printed rows, which are more numerous.
        data["Livre"] = new Dictionary<string, object?>
        {
            ["Periode"] = periodLabel,
            ["NombreBulletins"] = settled.Count,
            ["EstBrouillon"] = settled.Any(p => p.Status is PayslipStatus.Draft or PayslipStatus.Calculated)
        };

        // For each employee the list receives the rubric lines, then a net line, then a blank
        // separator row.
        var lignes = new List<Dictionary<string, object?>>();
        foreach (var p in settled)
        {
            // Only an employee's first rubric row carries the employee number and name. Later rows
            // get a single space, so the column appears empty without holding null.
            var premiere = true;
            // The book leaves out information lines, which the payslip prints. A line's category
            // therefore decides where it appears.
            foreach (var line in p.Result!.Lines.Where(l => l.Category != LineCategory.Information))
            {
                // Line's row has no employee or net keys, so they are added here. Net stays null
                // on rubric rows because the net has its own row.
                var row = Line(line);
                row["Matricule"] = premiere ? p.EmployeeNumber : " ";
                row["Nom"] = premiere ? p.EmployeeName : " ";
                row["Net"] = null;
                lignes.Add(row);
                premiere = false;
            }

            // The net row fills every column with null except the label and Net, so it lines up
            // with the rubric rows.
            lignes.Add(new Dictionary<string, object?>
            {
                ["Matricule"] = " ",
                ["Nom"] = " ",
                ["Libelle"] = rappelDistinct ? $"Net à payer – {p.PeriodLabel}" : "Net à payer",
                ["Base"] = null,
                ["Taux"] = null,
                ["Gain"] = null,
                ["Retenue"] = null,
                ["Patronal"] = null,
                ["Net"] = p.Result!.NetSalary
            });

            // BlankLine has no Matricule, Nom or Net keys. The three loops below add them so every
            // row exposes the same fields.
            lignes.Add(BlankLine());
        }

        // Only the blank separator rows lack these keys. Rubric rows and net rows already have
        // them set.
        foreach (var ligne in lignes.Where(l => !l.ContainsKey("Matricule")))
        {
            ligne["Matricule"] = " ";
        }

        foreach (var ligne in lignes.Where(l => !l.ContainsKey("Nom")))
        {
            ligne["Nom"] = " ";
        }

        foreach (var ligne in lignes.Where(l => !l.ContainsKey("Net")))
        {
            ligne["Net"] = null;
        }

        data["Rubriques"] = lignes;

        // TotalRetenues adds the advance to TotalDeductions for each payslip, as the payslip
        // totals do.
        data["Totaux"] = new Dictionary<string, object?>
        {
            ["Brut"] = settled.Sum(p => p.Result!.GrossSalary),
            ["TotalRetenues"] = settled.Sum(p => p.Result!.TotalDeductions + p.Result.Advance),
            ["ChargesPatronales"] = settled.Sum(p => p.Result!.EmployerContributions),
            ["Net"] = settled.Sum(p => p.Result!.NetSalary)
        };
    }

    /// <summary>
    /// La déclaration aux organismes : pour chacun, la base et les parts salariale et
    /// patronale de la CNSS et de l'AMO.
    /// </summary>
    public static void SocialStatement(
        IDictionary<string, object?> data,
        string periodLabel,
        IReadOnlyList<PayslipDto> payslips,
        IReadOnlyDictionary<Guid, EmployeeDto> employees)
    {
        // The CNSS and AMO figures come from the first line with that exact, case-sensitive code.
        // A missing line gives 0 in every cell rather than null.
        var rows = payslips
            .OrderBy(p => p.EmployeeNumber, StringComparer.OrdinalIgnoreCase)
            .Select(p =>
            {
                var cnss = p.Result!.Lines.FirstOrDefault(l => l.Code == "CNSS");
                var amo = p.Result!.Lines.FirstOrDefault(l => l.Code == "AMO");

                return new Dictionary<string, object?>
                {
                    ["Matricule"] = p.EmployeeNumber,
                    ["Nom"] = p.EmployeeName,
                    ["NumeroCnss"] = employees.GetValueOrDefault(p.EmployeeId)?.CnssNumber,
                    ["Jours"] = p.Result!.PaidDays,
                    ["BaseCnss"] = cnss?.Base ?? 0,
                    ["CnssSalarie"] = cnss?.EmployeeAmount ?? 0,
                    ["CnssPatronal"] = cnss?.EmployerAmount ?? 0,
                    ["BaseAmo"] = amo?.Base ?? 0,
                    ["AmoSalarie"] = amo?.EmployeeAmount ?? 0,
                    ["AmoPatronal"] = amo?.EmployerAmount ?? 0
                };
            })
            .ToList();

        // NombreBulletins is the row count, which here equals the number of payslips passed in,
        // because no payslip is filtered out.
        data["Etat"] = new Dictionary<string, object?>
        {
            ["Periode"] = periodLabel,
            ["NombreBulletins"] = rows.Count,
            ["EstBrouillon"] = payslips.Any(p => p.Status is PayslipStatus.Draft or PayslipStatus.Calculated)
        };

        data["Salaries"] = rows;

        // Sums one column by unboxing each cell as a decimal. A null cell would throw, which is
        // why the rows store 0 for a missing line.
        decimal Sum(string key) => rows.Sum(r => (decimal)r[key]!);

        // Each organisation total adds both shares: an employee share of 100 and an employer share
        // of 200 give 300.
        data["Totaux"] = new Dictionary<string, object?>
        {
            ["BaseCnss"] = Sum("BaseCnss"),
            ["CnssSalarie"] = Sum("CnssSalarie"),
            ["CnssPatronal"] = Sum("CnssPatronal"),
            ["TotalCnss"] = Sum("CnssSalarie") + Sum("CnssPatronal"),
            ["AmoSalarie"] = Sum("AmoSalarie"),
            ["AmoPatronal"] = Sum("AmoPatronal"),
            ["TotalAmo"] = Sum("AmoSalarie") + Sum("AmoPatronal")
        };
    }

    /// <summary>
    /// Le bordereau remis à la banque : un virement par salarié payé par virement, le net
    /// qu'il faut lui verser, et le RIB du salarié qui le reçoit. Ceux qui sont payés
    /// autrement ne paraissent pas ; les sans-RIB y paraissent, pour qu'on voie tout de
    /// suite à qui il en manque un.
    /// </summary>
    public static void TransferOrder(
        IDictionary<string, object?> data,
        string periodLabel,
        IReadOnlyList<PayslipDto> payslips,
        IReadOnlyDictionary<Guid, EmployeeDto> employees)
    {
        // Payslips with a net of zero or less never reach the order. Both the transfer count and
        // "PayesAutrement" are taken from this filtered list.
        var settled = payslips
            .Where(p => p.Result!.NetSalary > 0)
            .OrderBy(p => p.EmployeeNumber, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // A payment method pattern of null covers both an employee missing from the map and a null
        // method, so both count as transfers.
        var virements = settled
            .Where(p => employees.GetValueOrDefault(p.EmployeeId)?.PaymentMethod is null or PaymentMethod.Transfer)
            .ToList();

        // PayesAutrement is the difference between positive-net payslips and transfers: 10
        // positive nets and 7 transfers give 3. SansRib counts transfers with no bank account,
        // including employees missing from the map.
        data["Ordre"] = new Dictionary<string, object?>
        {
            ["Periode"] = periodLabel,
            ["NombreVirements"] = virements.Count,
            ["PayesAutrement"] = settled.Count - virements.Count,
            ["EstBrouillon"] = virements.Any(p => p.Status is PayslipStatus.Draft or PayslipStatus.Calculated),
            ["SansRib"] = virements.Count(p => employees.GetValueOrDefault(p.EmployeeId)?.BankAccount is null)
        };

        // A missing RIB prints the text "RIB manquant" instead of an empty cell, and the row keeps
        // its amount.
        data["Virements"] = virements.Select(p =>
        {
            var compte = employees.GetValueOrDefault(p.EmployeeId)?.BankAccount;
            return new Dictionary<string, object?>
            {
                ["Matricule"] = p.EmployeeNumber,
                ["Nom"] = p.EmployeeName,
                ["Banque"] = compte?.BankName,
                ["Rib"] = compte?.AccountNumber ?? "RIB manquant",
                ["Montant"] = p.Result!.NetSalary
            };
        }).ToList();

        // Only transfers are summed, so net pay settled another way stays out of the total.
        data["Totaux"] = new Dictionary<string, object?>
        {
            ["Net"] = virements.Sum(p => p.Result!.NetSalary)
        };
    }

    /// <summary>Une ligne blanche, qui complète le cadre.</summary>
    private static Dictionary<string, object?> BlankLine()
    {
        // The label is a non-breaking space instead of an empty string. The other keys match the
        // columns Line returns, so a padded row has every field a computed row has.
        return new Dictionary<string, object?>
        {
            ["Libelle"] = "\u00A0",
            ["Base"] = null,
            ["Taux"] = null,
            ["Gain"] = null,
            ["Retenue"] = null,
            ["Information"] = null,
            ["Patronal"] = null
        };
    }

    /// <summary>
    /// Maps one payroll line onto the printed columns, with zero amounts left as null. For example,
    /// an earning of 500 fills Gain with 500 and leaves Retenue null.
    /// </summary>
    internal static Dictionary<string, object?> Line(PayrollLine line)
    {
        // Un gain (heures supplémentaires comprises) tombe dans la colonne Gain ; le reste,
        // hors lignes d'information, dans la colonne Retenue.
        var earning = line.Category is LineCategory.Earning;
        // An information line fills only the Information column, even when its amount is 0. Gain
        // and Retenue stay null for it.
        var information = line.Category == LineCategory.Information;
        return new Dictionary<string, object?>
        {
            ["Libelle"] = line.Label,
            ["Base"] = line.Base == 0 ? null : line.Base,
            ["Taux"] = line.Rate == 0 ? null : line.Rate,
            ["Gain"] = earning && line.EmployeeAmount != 0 ? line.EmployeeAmount : null,
            ["Retenue"] = !earning && !information && line.EmployeeAmount != 0 ? line.EmployeeAmount : null,
            ["Information"] = information ? line.EmployeeAmount : null,
            ["Patronal"] = line.EmployerAmount == 0 ? null : line.EmployerAmount
        };
    }

    /// <summary>
    /// Returns null for a null address and otherwise passes on its parts.
    /// </summary>
    public static string? Address(Address? address)
    {
        return address is null
            ? null
            : Address(address.Line1, address.Line2, address.ZipCode, address.City, address.Country);
    }

    /// <summary>L'adresse sur plusieurs lignes, sans ses parties vides.</summary>
    public static string? Address(string? line1, string? line2, string? zipCode, string? city, string? country)
    {
        // Zip code and city share one line, and Trim removes the gap when one of them is blank.
        // Blank parts are dropped, so a lone city gives a single line.
        var value = string.Join('\n', new[] { line1, line2, $"{zipCode} {city}".Trim(), country }
            .Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s!.Trim()));
        // When every part is blank, the result is null rather than an empty string.
        return value.Length == 0 ? null : value;
    }

    /// <summary>
    /// Les identifiants légaux que l'employeur renseigne sous l'un des signes reconnus :
    /// on prend le premier dont la rubrique est saisie, sous n'importe lequel des signes.
    /// </summary>
    private static string? Identifier(CompanyDto company, string sign)
    {
        // An empty list stands in when Payroll or its identifiers are null, so the lookup returns
        // null instead of throwing.
        return Identifier(company.Payroll?.OtherIdentifiers ?? [], sign);
    }

    private static string? Identifier(IEnumerable<OtherIdentifier> others, string sign)
    {
        // The first match wins, compared without regard to case. The result is null when no label
        // matches.
        return others
            .FirstOrDefault(i => string.Equals(i.Label, sign, StringComparison.OrdinalIgnoreCase))?.Number;
    }

    /// <summary>
    /// Une mention légale « libellé : valeur », ou rien quand la valeur manque.
    /// </summary>
    private static string? Mention(string label, string? value)
    {
        // A blank value returns null, so Company's join leaves it out. The label RC with the value
        // v gives "RC : v".
        return string.IsNullOrWhiteSpace(value) ? null : $"{label} : {value}";
    }

    /// <summary>
    /// The employee contribution total used by the journal. The payslip totals and year-to-date
    /// totals add the same three shares inline.
    /// </summary>
    internal static decimal Contributions(PayrollResult result)
    {
        return result.CnssEmployee + result.AmoEmployee + result.FundsEmployee;
    }

    /// <summary>
    /// The journal's Autres column: CSS plus the advance. It leaves out the funds share because the
    /// journal's Cotisations column already holds it.
    /// </summary>
    internal static decimal OtherDeductions(PayrollResult result)
    {
        return result.Css + result.Advance;
    }

    internal static decimal StateOtherDeductions(PayrollResult result)
    {
        // The salary state's Autres column. It adds the funds share because that report prints
        // only CNSS and AMO separately.
        return result.FundsEmployee + result.Css + result.Advance;
    }
}
