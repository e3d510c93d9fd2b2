/*
 * Builds the print model of a salary simulation and opens its preview through the print
 * coordinator. PreviewAsync calls Data, which assembles nested dictionaries keyed by French field
 * names: the request summary, the calculation steps from Steps, the totals, and the payslip lines
 * without information lines. Steps reads the simulation result and its snapshot and returns label,
 * description and amount tuples in calculation order. It leaves out most optional steps when their
 * amount is zero or their line is absent. Everything is derived from the arguments, with no state
 * kept between calls.
 */
namespace QuadaNex.Client.Wpf.Services.Printing;

using System.Globalization;
using QuadaNex.Application.Dto;
using QuadaNex.Client.Wpf.Coordinators;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;

/// <summary>
/// Impression de la simulation de salaire : synthèse, totaux par origine et déroulé du calcul pas à pas.
/// </summary>
internal static class SimulationPrinting
{
    /// <summary>Ouvre l'aperçu de la simulation de salaire (impression, PDF, Word, Excel).</summary>
    public static Task PreviewAsync(
        IPrintCoordinator prints, SalarySimulationDto simulation, string employeeName,
        DateTime month, bool netToGross, decimal amount, ContractType contract, string profileName,
        int dependants, IReadOnlyList<(string Name, decimal Amount)> earnings, string currency)
    {
        var data = Data(simulation, employeeName, month, netToGross, amount,
            contract, profileName, dependants, earnings, currency);
        // A blank or whitespace-only name gives the generic title without a trailing space.
        var title = string.IsNullOrWhiteSpace(employeeName)
            ? "Simulation de salaire"
            : "Simulation de salaire " + employeeName;
        return prints.PreviewAsync(title, data, "SimulationDeSalaire");
    }

    /// <summary>
    /// Construit le modèle d'impression de la simulation : la demande, le bulletin, les totaux et le
    /// déroulé du calcul pas à pas — celui de l'écran, avec le montant de chaque étape.
    /// </summary>
    internal static Dictionary<string, object> Data(
        SalarySimulationDto simulation, string employeeName, DateTime month, bool netToGross,
        decimal amount, ContractType contract, string profileName, int dependants,
        IReadOnlyList<(string Name, decimal Amount)> earnings, string currency)
    {
        var result = simulation.Result;
        var fr = CultureInfo.GetCultureInfo("fr-FR");
        // French month names come out lowercase, so ToTitleCase capitalises the first letter of
        // each word in the label.
        var monthLabel = fr.TextInfo.ToTitleCase(month.ToString("MMMM yyyy", fr));
        // The per-hour unit is used only in the gross-to-net wording, because in net-to-gross mode
        // the amount is always a net to pay.
        var unit = simulation.IsHourly ? $"{currency}/h" : currency;
        var demand = netToGross
            ? $"net à payer de {amount:N2} {currency}, pour trouver le salaire de base"
            : $"salaire de base de {amount:N2} {unit}, pour trouver le net";

        // The steps are reused rather than rebuilt here, so the printed breakdown matches the
        // on-screen one; each tuple becomes a row with Libelle, Calcul and Montant keys.
        var steps = Steps(simulation, currency).Select(s => new Dictionary<string, object?>
        {
            ["Libelle"] = s.Label, ["Calcul"] = s.Description, ["Montant"] = s.Amount,
        }).ToList();

        // Two earnings named A of 500 and B of 300 give "A 500.00, B 300.00"; the N2 format
        // follows the current culture, not fr-FR, and an empty list gives an empty string.
        var earningsLabel = string.Join(", ", earnings.Select(e => $"{e.Name} {e.Amount:N2}"));

        return new Dictionary<string, object>
        {
            ["Simulation"] = new Dictionary<string, object?>
            {
                ["Salarie"] = employeeName,
                ["Mois"] = monthLabel,
                ["Demande"] = demand,
                ["Contrat"] = Texts.Label(contract),
                ["Profil"] = string.IsNullOrWhiteSpace(profileName) ? "—" : profileName,
                ["PersonnesACharge"] = dependants,
                ["Parametres"] = simulation.LegalParametersLabel,
                ["ParametresAValider"] = simulation.LegalParametersStatus != ParameterStatus.Validated,
                ["Rubriques"] = earningsLabel,
            },
            ["Etapes"] = steps,
            ["Totaux"] = new Dictionary<string, object?>
            {
                ["SalaireBase"] = simulation.BaseSalary,
                ["Brut"] = result.GrossSalary,
                ["TotalRetenues"] = result.TotalDeductions + result.Advance,
                ["NetAPayer"] = result.NetSalary,
                ["ChargesPatronales"] = result.EmployerContributions,
                ["CoutEmployeur"] = simulation.EmployerCost,
            },
            ["Lignes"] = result.Lines.Where(l => l.Category != LineCategory.Information)
                .Select(PrintData.Line).ToList(),
        };
    }

    /// <summary>
    /// Le déroulé du calcul pas à pas, avec le montant de chaque étape. C'est le même que celui qui est
    /// affiché à l'écran : un seul calcul, jamais réinventé pour l'impression.
    /// </summary>
    internal static IReadOnlyList<(string Label, string Description, decimal Amount)> Steps(
        SalarySimulationDto simulation, string currency)
    {
        // Trailing zeros are dropped: 4.48 prints as "4.48 %" and 6.00 as "6 %", using the current
        // culture.
        string Rate(decimal value) => $"{value:0.##} %";

        var result = simulation.Result;
        var snapshot = result.Snapshot;
        var steps = new List<(string Label, string Description, decimal Amount)>();

        // Hourly simulations explain the base as a rate times the month's hours, while monthly
        // ones show only the paid days.
        steps.Add(("Salaire de base",
            simulation.IsHourly ? $"taux horaire {simulation.BaseSalary:N2} {currency} × heures du mois ({result.PaidDays:0.##} jours payés)" : $"{result.PaidDays:0.##} jours payés, mois complet",
            result.BaseSalary));
        // Overtime, seniority and earnings steps appear only when non-zero, but the gross step
        // always appears.
        if (result.OvertimeAmount != 0)
        {
            steps.Add(("Heures supplémentaires", $"heures majorées au taux horaire de {snapshot.HourlyRate:N2} {currency}", result.OvertimeAmount));
        }

        if (result.SeniorityAmount != 0)
        {
            steps.Add(("Prime d'ancienneté", $"{Rate(snapshot.SeniorityRate)} du salaire de base ({snapshot.SeniorityYears:0.##} an(s) d'ancienneté)", result.SeniorityAmount));
        }

        if (result.EarningsAmount != 0)
        {
            steps.Add(("Indemnités et primes", "somme des rubriques saisies", result.EarningsAmount));
        }

        steps.Add(("Salaire brut", "base + heures supplémentaires + ancienneté + indemnités", result.GrossSalary));

        // Only the first line with each code is used, for its rate and base; the step amounts
        // still come from the result's own fields.
        var cnss = result.Lines.FirstOrDefault(l => l.Code == "CNSS");
        var amo = result.Lines.FirstOrDefault(l => l.Code == "AMO");
        if (cnss is not null)
        {
            // The rate is applied to the ceilinged base, and the uncapped CNSS base is shown only
            // for reference.
            steps.Add(("CNSS salarié", $"{Rate(cnss.Rate)} de {result.CnssCeilinged:N2} (base CNSS {result.CnssBase:N2}, plafonnée)", result.CnssEmployee));
        }

        if (amo is not null)
        {
            steps.Add(("AMO salarié", $"{Rate(amo.Rate)} de {amo.Base:N2}", result.AmoEmployee));
        }

        if (result.FundsEmployee != 0)
        {
            steps.Add(("Organismes sociaux (part salarié)", "taux ou montants fixes de chaque organisme choisi", result.FundsEmployee));
        }

        steps.Add(("Salaire brut imposable", "part du brut soumise à l'impôt (hors éléments exonérés)", result.TaxableGross));
        // The step is kept when the profile has a rate even if the expenses come to zero, so a
        // zero deduction is still explained.
        if (snapshot.ProfessionalExpenseRate != 0 || result.ProfessionalExpenses != 0)
        {
            steps.Add(("Frais professionnels", $"{Rate(snapshot.ProfessionalExpenseRate)} du brut imposable, dans la limite légale", result.ProfessionalExpenses));
        }

        steps.Add(("Net imposable", "brut imposable − cotisations − frais professionnels", result.NetTaxable));
        // Shown only when the snapshot carries an annualised value, since that value selects the
        // tax bracket.
        if (snapshot.AnnualizedNetTaxable != 0)
        {
            steps.Add(("Net imposable annualisé", "net imposable ramené à l'année pour choisir la tranche du barème", snapshot.AnnualizedNetTaxable));
        }

        // La formule de l'IR du profil, avec ses coefficients.
        steps.Add(("Impôt sur le revenu",
            $"net imposable × {Rate(snapshot.IncomeTaxRate)} − déduction de la tranche {snapshot.IncomeTaxDeduction:N2} ÷ 12 − charges de famille {snapshot.FamilyDeduction:N2}",
            result.IncomeTax));
        if (result.Css != 0)
        {
            steps.Add(("Contribution sociale de solidarité", "taux de la CSS sur la part du revenu au-delà du seuil", result.Css));
        }

        if (result.Advance != 0)
        {
            steps.Add(("Avance sur salaire", "retenue de l'avance", result.Advance));
        }

        // The net before rounding is always listed, and the rounding step follows it only when it
        // actually changes the net.
        steps.Add(("Net avant arrondi", "brut − retenues (cotisations, organismes, impôt, CSS, avances)", result.NetBeforeRounding));
        if (result.Rounding != 0)
        {
            steps.Add(("Arrondi", "arrondi du net au pas du profil de paie", result.Rounding));
        }

        steps.Add(("Net à payer", "net avant arrondi + arrondi", result.NetSalary));
        steps.Add(("Charges patronales", "CNSS, AMO et organismes, part de l'employeur", result.EmployerContributions));
        // The employer cost comes from the simulation, not from the payroll result, the same
        // source as the CoutEmployeur total in Data.
        steps.Add(("Coût employeur", "salaire brut + charges patronales", simulation.EmployerCost));

        return steps;
    }
}
