/*
 * Wraps each audit entry for display and turns its operation code into a readable label. AuditRow
 * passes the date, user and reference straight through from the entry, and asks
 * AuditTexts.Describe for the operation text. Describe first handles the status-change case, where
 * the submitted action decides the label. It then looks the code up in the table of operations,
 * and otherwise falls back to the raw code, with the action in parentheses when there is one. This
 * way an untranslated operation still shows something readable instead of failing.
 */
using QuadaNex.Application.Dto;

namespace QuadaNex.Client.Wpf.ViewModels;

/// <summary>Une opération du journal, mise en forme pour l'affichage.</summary>
public sealed class AuditRow(AuditEntryDto entry)
{
    /// <summary>
    /// No formatting is applied here; the value is exposed exactly as the entry holds it.
    /// </summary>
    public DateTime OccurredAt => entry.OccurredAt;

    public string UserName => entry.UserName;

    /// <summary>
    /// The label is computed on every read rather than stored. The row keeps only the entry
    /// captured by its primary constructor.
    /// </summary>
    public string Operation => AuditTexts.Describe(entry.Operation, entry.Action);

    public string Reference => entry.Reference;
}

/// <summary>
/// Un journal d'audit ne se lit pas s'il dit <c>ChangePayslipStatus</c> : c'est le libellé qui
/// rend l'historique utilisable. Toutefois une opération nouvelle dans le code ne doit jamais
/// faire tomber l'affichage : ce qui n'est pas traduit reste lisible tel quel.
/// </summary>
public static class AuditTexts
{
    /// <summary>
    /// Keys are matched with ordinal comparison, so case must match exactly: "saveEmployee" is not
    /// found and falls through to the raw-code display. Adding an entry here is all a new operation
    /// code needs to get a label. ChangePayslipStatus is deliberately absent, because its label
    /// comes from the action instead.
    /// </summary>
    private static readonly Dictionary<string, string> Operations = new(StringComparer.Ordinal)
    {
        ["SaveEmployee"] = "Enregistrement d'un salarié",
        ["DeleteEmployee"] = "Suppression d'un salarié",
        ["TerminateEmployee"] = "Sortie d'un salarié",
        ["RefreshWorkStoppages"] = "Mise à jour de la situation des arrêts de travail",
        ["ImportEmployees"] = "Import de salariés",
        ["ImportLegacyLeaveOpenings"] = "Reprise des soldes de congé d'ouverture",
        ["CreatePayslips"] = "Création des bulletins",
        ["SavePayslip"] = "Modification d'un bulletin",
        ["CalculatePayslip"] = "Calcul d'un bulletin",
        ["CalculatePayslips"] = "Calcul en masse des bulletins",
        ["DeletePayslip"] = "Suppression d'un bulletin",
        ["ImportPayslipVariables"] = "Import des variables du mois",
        ["ImportLegacyPayslips"] = "Reprise des bulletins de Smart-paie",
        ["SaveAbsence"] = "Enregistrement d'une absence",
        ["DeleteAbsence"] = "Suppression d'une absence",
        ["SaveLoan"] = "Enregistrement d'un prêt ou d'une avance",
        ["DeleteLoan"] = "Suppression d'un prêt ou d'une avance",
        ["SaveHomeLoan"] = "Enregistrement d'un crédit logement",
        ["DeleteHomeLoan"] = "Suppression d'un crédit logement",
        ["SaveIncomeTaxPayment"] = "Versement de l'IR",
        ["DeleteIncomeTaxPayment"] = "Suppression d'un versement de l'IR",
        ["SaveExerciceBeneficiaries"] = "Plans d'épargne et stock-options",
        ["CreateExercice"] = "Ouverture d'un exercice",
        ["CloseExercice"] = "Clôture d'un exercice",
        ["DeleteCompany"] = "Suppression d'un dossier",
        ["ReopenExercice"] = "Réouverture d'un exercice",
        ["ChangePeriodStatus"] = "Clôture ou réouverture d'une période",
        ["CreateCompany"] = "Création d'un dossier",
        ["UpdateCompany"] = "Modification de la société",
        ["BackupDatabase"] = "Sauvegarde de la base",
        ["RestoreDatabase"] = "Restauration de la base",
        ["BackupCompany"] = "Sauvegarde d'un dossier",
        ["RestoreCompany"] = "Restauration d'un dossier",
        ["SaveProfile"] = "Paramétrage : profil de paie",
        ["DeleteProfile"] = "Paramétrage : suppression d'un profil",
        ["SaveEarning"] = "Paramétrage : indemnité ou prime",
        ["DeleteEarning"] = "Paramétrage : suppression d'une rubrique",
        ["SaveFund"] = "Paramétrage : organisme social",
        ["DeleteFund"] = "Paramétrage : suppression d'un organisme",
        ["SaveLegalParameters"] = "Paramètres légaux : modification",
        ["ValidateLegalParameters"] = "Paramètres légaux : validation",
        ["SaveReferenceItem"] = "Paramétrage : élément de liste",
        ["ImportMunicipalities"] = "Paramétrage : import des villes et communes",
        ["DeleteReferenceItem"] = "Paramétrage : suppression d'un élément",
        ["SavePublicHoliday"] = "Paramétrage : jour férié",
        ["DeletePublicHoliday"] = "Paramétrage : suppression d'un jour férié",
        ["InitializeHolidays"] = "Initialisation des jours fériés",
        ["InitializeEarnings"] = "Chargement des primes et indemnités usuelles",
        ["InitializeAccountingAccounts"] = "Chargement des comptes usuels du journal",
        ["SaveAccountingAccounts"] = "Paramétrage : comptes du journal",
        ["CreateNumberingPolicy"] = "Paramétrage : numérotation",
    };

    /// <summary>La vraie nature d'un changement de statut dépend de l'action soumise.</summary>
    private static readonly Dictionary<string, string> PayslipActions = new(StringComparer.Ordinal)
    {
        ["Validate"] = "Validation d'un bulletin",
        ["BackToCalculated"] = "Bulletin remis à « calculé »",
        ["MarkPaid"] = "Bulletin marqué payé",
        ["UndoPaid"] = "Paiement d'un bulletin annulé",
    };

    /// <summary>Libellé à l'affichage, avec le type d'opération tel qu'il est saisi en cas d'inconnu.</summary>
    public static string Describe(string operation, string? action)
    {
        // Only ChangePayslipStatus is refined by its action. For example, action "MarkPaid" gives
        // the paid-payslip text from PayslipActions. A null or unlisted action skips this branch.
        if (operation == "ChangePayslipStatus"
            && action is not null
            && PayslipActions.TryGetValue(action, out string? specific))
        {
            return specific;
        }

        // Worked cases: ("SaveLoan", any action) gives its table label, and ("FooBar", null) gives
        // "FooBar". ("FooBar", "X") gives "FooBar (X)". ("ChangePayslipStatus", "Other") is not in
        // Operations either, so it shows "ChangePayslipStatus (Other)".
        return Operations.TryGetValue(operation, out string? label)
            ? label
            : action is null ? operation : $"{operation} ({action})";
    }
}
