using QuadaNex.Application.Accounting;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Commands;

/// <summary>Default earnings for new companies *and* for back-filling existing ones.</summary>
/// <remarks>Each default carries its Code, Label, EdiCode, Kind and the per-component IR / CNSS settings.
/// A new company receives the entire current set; an existing one receives the additions.</remarks>
public static class EarningSupport
{
    /// <summary>Treatment of one base for one component. <see cref="Cap"/> is only read for <c>Partial</c>.</summary>
    private sealed record Treatment(TaxRegime Regime, decimal Cap)
    {
        /// <summary>
        /// Only Upto produces Partial with a real cap. Taxable and Exempt carry 0, which is never
        /// read.
        /// </summary>
        public static Treatment Upto(decimal cap) => new(TaxRegime.Partial, cap);
        public static readonly Treatment Taxable = new(TaxRegime.Taxable, 0);
        public static readonly Treatment Exempt = new(TaxRegime.Exempt, 0);
    }

    /// <summary>
    /// One default earning, with its own income-tax and CNSS treatment.
    /// </summary>
    private sealed record Template(
        string Code,
        string Label,
        EarningKind Kind,
        Treatment IncomeTax,
        Treatment Cnss,
        string EdiCode);

    /// <summary>
    /// Codes and labels are each unique in this list. A default is skipped when the company already
    /// holds either one, so renaming a default here re-adds it to companies that have the old
    /// label.
    /// </summary>
    private static readonly Template[] Defaults =
    [
        T("PRIME_AID_ADHA", "Prime Aid Al Adha", EarningKind.Bonus, Treatment.Upto(2_500), Treatment.Upto(5_000), "NAT_ELEM_EXO_14"),
        Same("PRIME_OUTILLAGE", "Prime d'outillage", EarningKind.Bonus, Treatment.Upto(100), "NAT_ELEM_EXO_11"),
        T("IND_RENTREE_SCOLAIRE", "Indem. rentr\u00e9e scolaire", EarningKind.Indemnity, Treatment.Upto(2_500), Treatment.Upto(5_000), "NAT_ELEM_EXO_25"),
        Same("IND_DEMENAGEMENT", "Indemnit\u00e9 de d\u00e9m\u00e9nagement", EarningKind.Indemnity, Treatment.Exempt, "NAT_ELEM_EXO_20"),
        Same("IND_NOURRITURE_MARINS", "Nourriture accord\u00e9e aux officiers marins", EarningKind.Indemnity, Treatment.Exempt, "NAT_ELEM_EXO_15"),
        Same("IND_KILOMETRIQUE", "Indem. kilom\u00e9trique", EarningKind.Indemnity, Treatment.Exempt, "NAT_ELEM_EXO_4"),
        Same("COMMISSIONS", "Commissions", EarningKind.Bonus, Treatment.Taxable, "NAT_ELEM_EXO_25"),
        Same("IND_DEPLACEMENT_REGULIER", "Indem. de d\u00e9placement forfaitaire r\u00e9guliers", EarningKind.Indemnity, Treatment.Upto(5_000), "NAT_ELEM_EXO_3"),
        Same("PRIME_PANIER", "Prime de panier", EarningKind.Bonus, Treatment.Exempt, "NAT_ELEM_EXO_14"),
        Same("PRIME_RENDEMENT", "Pr. de rendement", EarningKind.Bonus, Treatment.Taxable, "NAT_ELEM_EXO_25"),
        Same("PRIME_TOURNEE", "Prime de tourn\u00e9e", EarningKind.Bonus, Treatment.Upto(1_500), "NAT_ELEM_EXO_7"),
        Same("IND_PIECES_JUSTIFICATIVES", "Indem. deplacement pi\u00e8ces justificatives", EarningKind.Indemnity, Treatment.Exempt, "NAT_ELEM_EXO_1"),
        Same("IND_REPRESENTATION", "Indem. representation", EarningKind.Indemnity, Treatment.Exempt, "NAT_ELEM_EXO_9"),
        Same("IND_DEPLACEMENT_PONCTUEL", "Indem. de d\u00e9placement forfaitaire ponctuels", EarningKind.Indemnity, Treatment.Exempt, "NAT_ELEM_EXO_2"),
        Same("TREIZIEME_MOIS", "13e mois", EarningKind.Bonus, Treatment.Taxable, "NAT_ELEM_EXO_25"),
        Same("IND_MALADIE", "Indem. maladie", EarningKind.Indemnity, Treatment.Taxable, "NAT_ELEM_EXO_23"),
        T("GRATIF_EVENEMENT_FAMILIAL", "Gratifications sociales \u00e9v\u00e8nement familial", EarningKind.Indemnity, Treatment.Upto(2_500), Treatment.Upto(5_000), "NAT_ELEM_EXO_17"),
        Same("IND_LAIT", "Indem. de lait", EarningKind.Indemnity, Treatment.Upto(150), "NAT_ELEM_EXO_13"),
        Same("PRIME_PRODUCTION", "Prime de production", EarningKind.Bonus, Treatment.Taxable, "NAT_ELEM_EXO_25"),
        Same("PRIME_SALISSURE", "Prime de salissure", EarningKind.Bonus, Treatment.Upto(210), "NAT_ELEM_EXO_12"),
        Same("VOYAGE_MECQUE", "Voyage \u00e0 la Mecque pour le p\u00e8lerinage", EarningKind.Indemnity, Treatment.Exempt, "NAT_ELEM_EXO_19"),
        Same("PRIMES_DIVERSES", "Primes diverses", EarningKind.Bonus, Treatment.Taxable, "NAT_ELEM_EXO_25"),
        Same("IND_TRANSPORT_HORS_URBAIN", "Indem. de transport hors p\u00e9rim\u00e8tre urbain", EarningKind.Indemnity, Treatment.Upto(750), "NAT_ELEM_EXO_6"),
        Same("IND_TRANSPORT_URBAIN", "Indem. de transport p\u00e9rim\u00e8tre urbain", EarningKind.Indemnity, Treatment.Upto(500), "NAT_ELEM_EXO_5"),
    ];

    /// <summary>
    /// For separate treatments, for example PRIME_AID_ADHA, whose income-tax cap is 2,500 and CNSS
    /// cap is 5,000.
    /// </summary>
    private static Template T(string code, string label, EarningKind kind, Treatment ir, Treatment cnss, string edi) =>
        new(code, label, kind, ir, cnss, edi);

    /// <summary>
    /// For one treatment applied to both, for example IND_LAIT, capped at 150 for income tax and
    /// for CNSS alike.
    /// </summary>
    private static Template Same(string code, string label, EarningKind kind, Treatment both, string edi) =>
        new(code, label, kind, both, both, edi);

    /// <returns>How many default components were added.</returns>
    public static async Task<int> AddDefaultsAsync(
        IEarningRepository repository,
        Guid companyId,
        bool newCompany,
        CancellationToken cancellationToken)
    {
        // A new company has nothing, so the existing set needn't be read at all.
        IReadOnlyList<Earning> existing = newCompany ? [] : await repository.ListAsync(false, cancellationToken);
        // Matching ignores case, so an existing "prime_panier" blocks PRIME_PANIER.
        HashSet<string> codes = existing.Select(e => e.Code).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // A default whose label the company already holds, even under another code, is left alone.
        HashSet<string> labels = existing.Select(e => e.Label).ToHashSet(StringComparer.OrdinalIgnoreCase);

        var added = 0;
        // Defaults are saved one by one in list order. If a save fails, the ones before it stay
        // saved and the count is not returned.
        foreach (Template template in Defaults)
        {
            if (codes.Contains(template.Code) || labels.Contains(template.Label))
                continue;

            // A default starts with no amount, no percentage, no prorata and outside the seniority
            // base, with its account taken from its kind.
            var earning = new Earning(
                companyId: companyId,
                code: template.Code,
                label: template.Label,
                kind: template.Kind,
                percentOfBase: null,
                defaultAmount: 0,
                prorata: false,
                incomeTax: template.IncomeTax.Regime,
                incomeTaxExemptCap: template.IncomeTax.Cap,
                cnss: template.Cnss.Regime,
                cnssExemptCap: template.Cnss.Cap,
                inSeniorityBase: false,
                accountingAccount: AccountingDefaults.AccountOf(template.Kind),
                ediCode: template.EdiCode,
                isActive: true);

            await repository.SaveAsync(earning, cancellationToken);
            added++;
        }

        return added;
    }
}
