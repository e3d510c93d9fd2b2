using System.Collections.Generic;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Wpf.Services;

/// <summary>Libellés français et listes déroulantes des énumérations (contrat, mode de paiement, situation…).</summary>
public static class Texts
{
    /// <summary>
    /// Unmatched values fall back to the enum name rather than a fixed French label, so a new
    /// contract type still appears distinctly in the list.
    /// </summary>
    public static string Label(ContractType value) => value switch
    {
        ContractType.Cdi => "Permanent",
        ContractType.Stagiaire => "Stagiaire",
        ContractType.Occasionnel => "Occasionnel",
        ContractType.Exonere => "Exonéré",
        ContractType.Anapec1 => "Anapec I",
        ContractType.Anapec2 => "Anapec II",
        ContractType.Anapec3 => "Anapec III",
        ContractType.Tahfiz => "Tahfiz",
        ContractType.Idmaj => "Idmaj",
        ContractType.ExonereIr => "Exonéré d'IR",
        ContractType.EnseignantVacataire => "Enseignant vacataire",
        ContractType.Doctorant => "Doctorant",
        _ => value.ToString(),
    };

    /// <summary>
    /// Any value not matched here, including Mensuel and undefined casts, falls back to "Mensuel";
    /// adding a new frequency without a case would silently show it as monthly.
    /// </summary>
    public static string Label(PaymentFrequency value) => value switch
    {
        PaymentFrequency.Journalier => "Journalier",
        PaymentFrequency.Hebdomadaire => "Hebdomadaire",
        PaymentFrequency.Quinzaine => "Quinzaine",
        _ => "Mensuel",
    };

    /// <summary>
    /// The default arm labels every unmatched value "Virement", so a new payment method needs its
    /// own case or it is displayed as a bank transfer.
    /// </summary>
    public static string Label(PaymentMethod value) => value switch
    {
        PaymentMethod.Especes => "Espèces",
        PaymentMethod.Cheque => "Chèque",
        _ => "Virement",
    };

    public static string Label(MaritalStatus value) => value switch
    {
        MaritalStatus.Celibataire => "Célibataire",
        MaritalStatus.Marie => "Marié(e)",
        MaritalStatus.Divorce => "Divorcé(e)",
        _ => "Veuf(ve)",
    };

    /// <summary>
    /// SarlAu is labelled as an individual enterprise while SarlUnipersonnelle carries the
    /// single-partner SARL label; keep the mapping aligned with the stored value, not the member
    /// name.
    /// </summary>
    public static string Label(LegalStatus value) => value switch
    {
        LegalStatus.SarlAu => "Entreprise individuelle",
        LegalStatus.SarlUnipersonnelle => "SARL à associé unique",
        LegalStatus.Sarl => "SARL",
        LegalStatus.Gie => "GIE",
        LegalStatus.Snc => "SNC",
        LegalStatus.Sas => "SAS",
        LegalStatus.Sa => "SA",
        _ => "Autre",
    };

    /// <summary>
    /// Every value other than Homme, including undefined casts, is labelled "Femme".
    /// </summary>
    public static string Label(Sex value) => value == Sex.Homme ? "Homme" : "Femme";

    /// <summary>
    /// Any value without a case, including the active state, reads "Actif"; ActionMotif is
    /// deliberately shown as "Autre", not by its name.
    /// </summary>
    public static string Label(EmployeeSituation value) => value switch
    {
        EmployeeSituation.Entrant => "Entrant",
        EmployeeSituation.Sortant => "Sortant",
        EmployeeSituation.Decede => "Décédé",
        EmployeeSituation.ConMaternite => "Congé de maternité",
        EmployeeSituation.ConMaladie => "Congé de maladie",
        EmployeeSituation.AccidentTravail => "Accident de travail",
        EmployeeSituation.MaladieProfessionnelle => "Maladie professionnelle",
        EmployeeSituation.MaintenuSs => "Maintenu sans salaire",
        EmployeeSituation.ActionMotif => "Autre",
        _ => "Actif",
    };

    /// <summary>Libellé d'un statut de bulletin.</summary>
    public static string Label(PayslipStatus value) => value switch
    {
        PayslipStatus.Brouillon => "Brouillon",
        PayslipStatus.Calcule => "Calculé",
        PayslipStatus.Valide => "Validé",
        _ => "Payé",
    };

    /// <summary>Nature d'un élément de rémunération (paramétré).</summary>
    public static string Label(EarningKind value) => value switch
    {
        EarningKind.Indemnite => "Indemnité",
        EarningKind.Prime => "Prime",
        _ => "Avantage en nature",
    };

    /// <summary>Régime fiscal d'un élément imposable.</summary>
    public static string Label(TaxRegime value) => value switch
    {
        TaxRegime.Imposable => "Imposable",
        TaxRegime.Exonere => "Exonéré",
        _ => "Partiel (plafond)",
    };

    /// <summary>Statut d'une journée de la liste de présence.</summary>
    public static string Label(DayStatus value) => value switch
    {
        DayStatus.Absent => "Non travaillé",
        DayStatus.MiJournee => "Demi-journée",
        _ => "Journée",
    };

    /// <summary>Mode de régularisation du taux IR (configurable).</summary>
    public static string Label(RegularizationMode value) => value == RegularizationMode.Annuelle
        ? "Annuelle (décembre)"
        : "Mensuelle (cumul)";

    /// <summary>Arrondi du net à payer.</summary>
    public static string Label(NetRounding value) => value switch
    {
        NetRounding.Aucun => "Pas d'arrondi",
        NetRounding.Cinq => "0,05 DH",
        NetRounding.Dix => "0,10 DH",
        NetRounding.Vingt => "0,20 DH",
        NetRounding.Cinquante => "0,50 DH",
        NetRounding.Cent => "1 DH",
        _ => "5 DH",
    };

    /// <summary>
    /// Only CongeExceptionnel states "(payé)" in its label; unmatched values read "Autre".
    /// </summary>
    public static string Label(AbsenceType value) => value switch
    {
        AbsenceType.CongePaye => "Congé payé",
        AbsenceType.CongeSansSolde => "Congé sans solde",
        AbsenceType.Maladie => "Maladie",
        AbsenceType.Maternite => "Maternité",
        AbsenceType.AccidentTravail => "Accident de travail",
        AbsenceType.CongeExceptionnel => "Congé exceptionnel (payé)",
        AbsenceType.AbsenceAutorisee => "Absence autorisée",
        _ => "Autre",
    };

    /// <summary>
    /// Values without a case, normally the full-day member, read "Journée entière".
    /// </summary>
    public static string Label(HalfDay value) => value switch
    {
        HalfDay.Matin => "Matin",
        HalfDay.ApresMidi => "Après-midi",
        _ => "Journée entière",
    };

    /// <summary>
    /// Only LogementSocial gets the capital-and-interest label; every other value is shown as the
    /// standard interest-only deduction.
    /// </summary>
    public static string Label(HomeLoanType value) => value == HomeLoanType.LogementSocial
        ? "Logement social (capital et intérêts)"
        : "Standard (intérêts déductibles)";

    /// <summary>
    /// Anything other than Pret is labelled "Avance".
    /// </summary>
    public static string Label(LoanType value) => value == LoanType.Pret ? "Prêt" : "Avance";

    /// <summary>
    /// Only Actif reads "Validé"; every other status reads "À valider".
    /// </summary>
    public static string Label(ParameterStatus value) => value == ParameterStatus.Actif ? "Validé" : "À valider";

    /// <summary>Catégorie d'une ligne de bulletin.</summary>
    public static string Label(LineCategory value) => value switch
    {
        LineCategory.Gain => "Gain",
        LineCategory.Cotisation => "Cotisation",
        LineCategory.Impot => "Impôt",
        LineCategory.Retenue => "Retenue",
        LineCategory.Patronal => "Patronal",
        LineCategory.Information => "Information",
        _ => "Ajustement",
    };

    /// <summary>
    /// Builds one option per declared enum member, in Enum.GetValues order (ascending underlying
    /// value), so drop-downs list members in declaration-value order and pick up new members
    /// automatically. Aliased members that share a value each get their own entry.
    /// </summary>
    public static IReadOnlyList<OptionItem<T>> Options<T>(System.Func<T, string> label) where T : struct, System.Enum
    {
        var list = new List<OptionItem<T>>();
        foreach (var value in System.Enum.GetValues<T>())
            list.Add(new OptionItem<T>(value, label(value)));
        return list.AsReadOnly();
    }

    /// <summary>
    /// These lists are built once at type initialization and returned read-only; every view binds
    /// to the same instances, so they must not be mutated or re-created per screen.
    /// </summary>
    public static IReadOnlyList<OptionItem<ContractType>> ContractTypes { get; } = Options<ContractType>(Label);
    public static IReadOnlyList<OptionItem<PaymentFrequency>> Frequencies { get; } = Options<PaymentFrequency>(Label);
    public static IReadOnlyList<OptionItem<PaymentMethod>> PaymentMethods { get; } = Options<PaymentMethod>(Label);
    public static IReadOnlyList<OptionItem<MaritalStatus>> MaritalStatuses { get; } = Options<MaritalStatus>(Label);
    public static IReadOnlyList<OptionItem<LegalStatus>> LegalStatuses { get; } = Options<LegalStatus>(Label);
    public static IReadOnlyList<OptionItem<Sex>> Sexes { get; } = Options<Sex>(Label);
    public static IReadOnlyList<OptionItem<EmployeeSituation>> Situations { get; } = Options<EmployeeSituation>(Label);
    /// <summary>
    /// Values are percentage points of overtime increase (25m means +25 %), not multipliers; listed
    /// by hand because they are decimals, not an enum.
    /// </summary>
    public static IReadOnlyList<OptionItem<decimal>> OvertimeRates { get; } = new[]
    {
        new OptionItem<decimal>(25m, "25 % (jour)"),
        new OptionItem<decimal>(50m, "50 % (nuit, ou jour de repos)"),
        new OptionItem<decimal>(100m, "100 % (nuit du jour de repos)"),
    };
    public static IReadOnlyList<OptionItem<EarningKind>> EarningKinds { get; } = Options<EarningKind>(Label);
    public static IReadOnlyList<OptionItem<TaxRegime>> TaxRegimes { get; } = Options<TaxRegime>(Label);
    public static IReadOnlyList<OptionItem<RegularizationMode>> Regularizations { get; } = Options<RegularizationMode>(Label);
    public static IReadOnlyList<OptionItem<NetRounding>> Roundings { get; } = Options<NetRounding>(Label);
    public static IReadOnlyList<OptionItem<AbsenceType>> AbsenceTypes { get; } = Options<AbsenceType>(Label);
    public static IReadOnlyList<OptionItem<HalfDay>> HalfDays { get; } = Options<HalfDay>(Label);
    public static IReadOnlyList<OptionItem<HomeLoanType>> HomeLoanTypes { get; } = Options<HomeLoanType>(Label);
    public static IReadOnlyList<OptionItem<LoanType>> LoanTypes { get; } = Options<LoanType>(Label);
    public static IReadOnlyList<OptionItem<DayStatus>> DayStatuses { get; } = Options<DayStatus>(Label);
}
