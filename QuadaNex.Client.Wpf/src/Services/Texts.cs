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
        ContractType.Permanent => "Permanent",
        ContractType.Intern => "Stagiaire",
        ContractType.Occasional => "Occasionnel",
        ContractType.Exempt => "Exonéré",
        ContractType.AnapecI => "Anapec I",
        ContractType.AnapecII => "Anapec II",
        ContractType.AnapecIII => "Anapec III",
        ContractType.Tahfiz => "Tahfiz",
        ContractType.Idmaj => "Idmaj",
        ContractType.IncomeTaxExempt => "Exonéré d'IR",
        ContractType.TemporaryTeacher => "Enseignant vacataire",
        ContractType.PhdStudent => "Doctorant",
        _ => value.ToString(),
    };

    /// <summary>
    /// Any value not matched here, including Monthly and undefined casts, falls back to "Mensuel";
    /// adding a new frequency without a case would silently show it as monthly.
    /// </summary>
    public static string Label(PaymentFrequency value) => value switch
    {
        PaymentFrequency.Daily => "Journalier",
        PaymentFrequency.Weekly => "Hebdomadaire",
        PaymentFrequency.Fortnightly => "Quinzaine",
        _ => "Mensuel",
    };

    /// <summary>
    /// The default arm labels every unmatched value "Virement", so a new payment method needs its
    /// own case or it is displayed as a bank transfer.
    /// </summary>
    public static string Label(PaymentMethod value) => value switch
    {
        PaymentMethod.Cash => "Espèces",
        PaymentMethod.Cheque => "Chèque",
        _ => "Virement",
    };

    public static string Label(MaritalStatus value) => value switch
    {
        MaritalStatus.Single => "Célibataire",
        MaritalStatus.Married => "Marié(e)",
        MaritalStatus.Divorced => "Divorcé(e)",
        _ => "Veuf(ve)",
    };

    /// <summary>
    /// SoleProprietorship is labelled as an individual enterprise while SingleMemberSarl carries
    /// the single-partner SARL label.
    /// </summary>
    public static string Label(LegalStatus value) => value switch
    {
        LegalStatus.SoleProprietorship => "Entreprise individuelle",
        LegalStatus.SingleMemberSarl => "SARL à associé unique",
        LegalStatus.Sarl => "SARL",
        LegalStatus.Gie => "GIE",
        LegalStatus.Snc => "SNC",
        LegalStatus.Sas => "SAS",
        LegalStatus.Sa => "SA",
        _ => "Autre",
    };

    /// <summary>
    /// Every value other than Male, including undefined casts, is labelled "Femme".
    /// </summary>
    public static string Label(Sex value) => value == Sex.Male ? "Homme" : "Femme";

    /// <summary>
    /// Any value without a case, including the active state (Working), reads "Actif"; Other is
    /// shown as "Autre".
    /// </summary>
    public static string Label(EmployeeSituation value) => value switch
    {
        EmployeeSituation.Incoming => "Entrant",
        EmployeeSituation.Outgoing => "Sortant",
        EmployeeSituation.Deceased => "Décédé",
        EmployeeSituation.Maternity => "Congé de maternité",
        EmployeeSituation.Sickness => "Congé de maladie",
        EmployeeSituation.WorkAccident => "Accident de travail",
        EmployeeSituation.OccupationalDisease => "Maladie professionnelle",
        EmployeeSituation.MaintainedWithoutPay => "Maintenu sans salaire",
        EmployeeSituation.Other => "Autre",
        _ => "Actif",
    };

    /// <summary>Libellé d'un statut de bulletin.</summary>
    public static string Label(PayslipStatus value) => value switch
    {
        PayslipStatus.Draft => "Brouillon",
        PayslipStatus.Calculated => "Calculé",
        PayslipStatus.Validated => "Validé",
        _ => "Payé",
    };

    /// <summary>Nature d'un élément de rémunération (paramétré).</summary>
    public static string Label(EarningKind value) => value switch
    {
        EarningKind.Indemnity => "Indemnité",
        EarningKind.Bonus => "Prime",
        _ => "Avantage en nature",
    };

    /// <summary>Régime fiscal d'un élément imposable.</summary>
    public static string Label(TaxRegime value) => value switch
    {
        TaxRegime.Taxable => "Imposable",
        TaxRegime.Exempt => "Exonéré",
        _ => "Partiel (plafond)",
    };

    /// <summary>Statut d'une journée de la liste de présence.</summary>
    public static string Label(DayStatus value) => value switch
    {
        DayStatus.Off => "Non travaillé",
        DayStatus.HalfDay => "Demi-journée",
        _ => "Journée",
    };

    /// <summary>Mode de régularisation du taux IR (configurable).</summary>
    public static string Label(RegularizationMode value) => value == RegularizationMode.Annual
        ? "Annuelle (décembre)"
        : "Mensuelle (cumul)";

    /// <summary>Arrondi du net à payer.</summary>
    public static string Label(NetRounding value) => value switch
    {
        NetRounding.None => "Pas d'arrondi",
        NetRounding.Cents5 => "0,05 DH",
        NetRounding.Cents10 => "0,10 DH",
        NetRounding.Cents20 => "0,20 DH",
        NetRounding.Cents50 => "0,50 DH",
        NetRounding.Unit => "1 DH",
        _ => "5 DH",
    };

    /// <summary>
    /// Only Exceptional states "(payé)" in its label; unmatched values read "Autre".
    /// </summary>
    public static string Label(AbsenceType value) => value switch
    {
        AbsenceType.PaidLeave => "Congé payé",
        AbsenceType.UnpaidLeave => "Congé sans solde",
        AbsenceType.Sickness => "Maladie",
        AbsenceType.Maternity => "Maternité",
        AbsenceType.WorkAccident => "Accident de travail",
        AbsenceType.Exceptional => "Congé exceptionnel (payé)",
        AbsenceType.Authorized => "Absence autorisée",
        _ => "Autre",
    };

    /// <summary>
    /// Values without a case, normally the full-day member, read "Journée entière".
    /// </summary>
    public static string Label(HalfDay value) => value switch
    {
        HalfDay.Morning => "Matin",
        HalfDay.Afternoon => "Après-midi",
        _ => "Journée entière",
    };

    /// <summary>
    /// Only Social gets the capital-and-interest label; every other value is shown as the
    /// standard interest-only deduction.
    /// </summary>
    public static string Label(HomeLoanType value) => value == HomeLoanType.Social
        ? "Logement social (capital et intérêts)"
        : "Standard (intérêts déductibles)";

    /// <summary>
    /// Anything other than Loan is labelled "Avance".
    /// </summary>
    public static string Label(LoanType value) => value == LoanType.Loan ? "Prêt" : "Avance";

    /// <summary>
    /// Only Validated reads "Validé"; every other status reads "À valider".
    /// </summary>
    public static string Label(ParameterStatus value) => value == ParameterStatus.Validated ? "Validé" : "À valider";

    /// <summary>Catégorie d'une ligne de bulletin.</summary>
    public static string Label(LineCategory value) => value switch
    {
        LineCategory.Earning => "Gain",
        LineCategory.Contribution => "Cotisation",
        LineCategory.Tax => "Impôt",
        LineCategory.Deduction => "Retenue",
        LineCategory.Employer => "Patronal",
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
