/*
 * Describes, as plain data, each payroll print model and the fields its template may use. The
 * static Documents list holds one PrintDocumentInfo per model, each made of PrintFieldGroup
 * sections built by the private factory methods below. For maps a template file name back to its
 * model. The factories are called once per model, so a section such as the company block is built
 * anew for every model that lists it, and a change to a factory reaches every model that calls it.
 * F builds one field, Group a plain section and Rows a repeated table section, and variants such
 * as the padded payslip table are made with `with` copies rather than edits.
 */
namespace QuadaNex.Client.Wpf.Services.Printing;

/// <summary>
/// The catalog of the payroll document models: every model, the fields
/// it may use, and what each one is (date, name, …), so the page's field
/// picker and its help run off one source. When a model gains or loses a
/// field, the change goes here — the picker, the descriptions and the
/// help all follow.
/// </summary>
public static class PrintFieldCatalog
{
    /// <summary>Every model the payroll printing ships, in model order.</summary>
    public static IReadOnlyList<PrintDocumentInfo> Documents { get; } =
    [
        new("BulletinDePaie", "Bulletin de paie",
            "Le bulletin d'un salarié. Les modèles « BulletinDePaie - Nom » (choisis dans le profil de paie) ont les mêmes champs.",
            [
                General(),
                Company(),
                Employee(),
                Payslip(),
                PayslipLines("Lignes", "Lignes du bulletin", blankRows: true),
                PayslipTotals(),
                Cumuls(),
                Leave(),
            ]),

        new("JournalDePaie", "Journal de paie",
            "Les bulletins d'une période, une ligne par salarié.",
            [
                General(),
                Company(),
                Statement("Journal", "Journal", "bulletin(s)"),
                JournalRows(),
                JournalTotals(),
            ]),

        new("EtatDePaie", "État de paie",
            "Les bulletins d'une période, une ligne large par salarié, du salaire de base au net.",
            [
                General(),
                Company(),
                Statement("Etat", "État", "bulletin(s)"),
                StateRows(),
                StateTotals(),
            ]),

        new("LivreDePaie", "Livre de paie",
            "Toutes les rubriques de tous les bulletins d'une période, salarié après salarié (nommé sur sa première ligne, son net sur la dernière, une ligne vide entre deux salariés).",
            [
                General(),
                Company(),
                Statement("Livre", "Livre", "bulletin(s)"),
                BookRows(),
                BookTotals(),
            ]),

        new("EtatCnssAmo", "État CNSS et AMO",
            "Les cotisations CNSS et AMO d'une période, par salarié.",
            [
                General(),
                Company(),
                Statement("Etat", "État", "bulletin(s)"),
                SocialRows(),
                SocialTotals(),
            ]),

        new("OrdreDeVirement", "Ordre de virement",
            "Les nets à virer d'une période (salariés payés par virement, bulletins non encore payés).",
            [
                General(),
                Company(),
                TransferOrder(),
                Transfers(),
                new PrintFieldGroup("Totaux", "Totaux", "Total de l'ordre.", false, new[]
                {
                    F("Totaux.Net", "Total à virer", PrintFieldKind.Amount, "84 250,00"),
                }),
            ]),

        new("AttestationDeTravail", "Attestation de travail",
            "L'attestation de travail d'un salarié, accordée au sexe du salarié.",
            [
                General(),
                Company(),
                Employee(),
                Certificate(withSalary: false),
            ]),

        new("AttestationDeSalaire", "Attestation de salaire",
            "L'attestation de salaire : salaire du dernier bulletin validé, sinon une simulation du salaire de base (le modèle le signale).",
            [
                General(),
                Company(),
                Employee(),
                Certificate(withSalary: true),
            ]),

        new("SimulationDeSalaire", "Simulation de salaire",
            "La simulation de la fiche du salarié : hypothèses, calcul étape par étape, bulletin simulé et coût employeur.",
            [
                General(),
                Company(),
                Simulation(),
                Steps(),
                PayslipLines("Lignes", "Lignes du bulletin simulé", blankRows: false),
                SimulationTotals(),
            ]),
    ];

    /// <summary>The model a template file comes from, matched on its name.</summary>
    public static PrintDocumentInfo? For(string templateName)
    {
        // Strips any directory and only the last extension, so «C:\Modèles\JournalDePaie.docx»
        // becomes «JournalDePaie», while «JournalDePaie.old.docx» becomes «JournalDePaie.old» and
        // matches no model.
        var name = Path.GetFileNameWithoutExtension(templateName);
        // Exact, case-insensitive match against each model's Template name, taking the first hit
        // in list order, so «journaldepaie.docx» finds the Journal de paie model. The Template
        // names in Documents are all distinct, so list order only matters for the fallback below.
        var model = Documents.FirstOrDefault(d =>
            string.Equals(d.Template, name, StringComparison.OrdinalIgnoreCase));
        // With no exact match, only names starting with «BulletinDePaie - » (space, dash, space,
        // any case) fall back to Documents[0], the payslip model, so that model has to stay first
        // in the list. «BulletinDePaie - Atelier Atlas.docx» gives the payslip model, while
        // «BulletinDePaie-Atlas» or an empty name gives null.
        if (model is not null)
        {
            return model;
        }

        // A named template: « BulletinDePaie - Atelier Atlas ».
        return name.StartsWith("BulletinDePaie - ", StringComparison.OrdinalIgnoreCase)
            ? Documents[0]
            : null;
    }

    private const PrintFieldKind Text = PrintFieldKind.Text;
    private const PrintFieldKind Amount = PrintFieldKind.Amount;
    private const PrintFieldKind Number = PrintFieldKind.Number;
    private const PrintFieldKind Date = PrintFieldKind.Date;
    private const PrintFieldKind Condition = PrintFieldKind.Condition;
    private const PrintFieldKind Image = PrintFieldKind.Image;

    /// <summary>
    /// Hint shared by every repeated group built by Rows. PayslipLines with blankRows swaps it for
    /// a longer text that writes these two sentences out again word for word, so the two texts only
    /// stay in step if they are edited together.
    /// </summary>
    private const string Row =
        "Liste : placez ces champs dans une ligne de tableau, elle est répétée pour chaque élément. " +
        "Hors d'un tableau ils restent vides.";

    /// <summary>
    /// Builds one field through the four-argument constructor and sets no Repeated value itself;
    /// Rows is what marks fields as repeated.
    /// </summary>
    private static PrintField F(string path, string description, PrintFieldKind kind, string example) =>
        new(path, description, kind, example);

    /// <summary>
    /// Plain, non-repeated section: the fourth constructor argument is false and the hint is kept
    /// as given. Throughout this file the prefix matches the first segment of every field path in
    /// the group (for example «Societe» for «Societe.Nom»), and nothing here enforces it.
    /// </summary>
    private static PrintFieldGroup Group(string prefix, string title, string hint, params PrintField[] fields) =>
        new(prefix, title, hint, false, fields);

    /// <summary>
    /// Repeated section: the fourth argument is true, the hint is Row, and each field is copied
    /// with Repeated = true, so callers can pass ordinary F fields. The with-expression makes new
    /// records and leaves the fields passed in unchanged, and ToArray builds the copies once
    /// instead of keeping a lazy Select.
    /// </summary>
    private static PrintFieldGroup Rows(string prefix, string title, params PrintField[] fields) =>
        new(prefix, title, Row, true, fields.Select(f => f with { Repeated = true }).ToArray());

    // --- The sections every model can start with ---

    private static PrintFieldGroup General() => new(string.Empty, "Général",
        "Sur tous les documents.",
        false,
        new[]
        {
            F("DateImpression", "Date et heure de l'impression", PrintFieldKind.Date, "25/11/2026"),
            F("Devise", "Devise imprimée après les montants", PrintFieldKind.Text, "DH"),
        });

    /// <summary>
    /// Company block, listed by every model. Adresse samples a two-line value with an embedded
    /// newline, Logo is the only Image-kind field in the whole catalog, and MentionsLegales gathers
    /// several company identifiers on one line.
    /// </summary>
    private static PrintFieldGroup Company() => Group("Societe", "Société",
        "La société ouverte (Dossier › Fiche société), sur tous les documents.",
        F("Societe.Nom", "Raison sociale", PrintFieldKind.Text, "Atelier Atlas SARL"),
        F("Societe.Code", "Code de la société", PrintFieldKind.Text, "ATLAS"),
        F("Societe.Logo", "Logo (fichier image de la fiche société)", PrintFieldKind.Image, "logo.png"),
        F("Societe.Adresse", "Adresse complète (sur plusieurs lignes)", PrintFieldKind.Text, "12, rue Ibn Battouta\n20000 Casablanca"),
        F("Societe.Ville", "Ville", PrintFieldKind.Text, "Casablanca"),
        F("Societe.Telephone", "Téléphone", PrintFieldKind.Text, "05 22 00 00 00"),
        F("Societe.Mobile", "Mobile", PrintFieldKind.Text, "06 00 00 00 00"),
        F("Societe.Fax", "Fax", PrintFieldKind.Text, "05 22 00 00 01"),
        F("Societe.Email", "E-mail", PrintFieldKind.Text, "contact@societe.example"),
        F("Societe.Ice", "Identifiant commun de l'entreprise (ICE)", PrintFieldKind.Text, "001234567000089"),
        F("Societe.Rc", "Registre du commerce", PrintFieldKind.Text, "123456"),
        F("Societe.VilleRc", "Ville du tribunal du registre du commerce", PrintFieldKind.Text, "Casablanca"),
        F("Societe.If", "Identifiant fiscal", PrintFieldKind.Text, "12345678"),
        F("Societe.Tp", "Taxe professionnelle (patente)", PrintFieldKind.Text, "34567890"),
        F("Societe.Cnss", "N° d'affiliation CNSS", PrintFieldKind.Text, "1234567"),
        F("Societe.Cimr", "N° d'adhérent CIMR (autres affiliations)", PrintFieldKind.Text, "CI12345"),
        F("Societe.Capital", "Capital social", PrintFieldKind.Amount, "100 000,00"),
        F("Societe.Activite", "Activité", PrintFieldKind.Text, "Fabrication de meubles"),
        F("Societe.Banque", "Banque du compte de paie", PrintFieldKind.Text, "Attijariwafa bank"),
        F("Societe.Rib", "RIB du compte de paie (compte à débiter)", PrintFieldKind.Text, "007 780 0001234567890123 45"),
        F("Societe.Signataire", "Nom du signataire", PrintFieldKind.Text, "Karim Alaoui"),
        F("Societe.FonctionSignataire", "Fonction du signataire", PrintFieldKind.Text, "Gérant"),
        F("Societe.MentionsLegales", "Mentions légales sur une ligne (capital, RC, IF, TP, CNSS, ICE remplis)", PrintFieldKind.Text, "Capital : 100 000,00 – RC : 123456 – IF : 12345678"));

    /// <summary>
    /// Employee sheet, used by the payslip and both certificates. It uses the singular «Salarie»
    /// prefix. The plural «Salaries» belongs to the per-employee statement rows, where Nom holds
    /// the full name («Sara Bennani»). Here Salarie.Nom holds the surname only, and NomComplet
    /// joins first name and surname.
    /// </summary>
    private static PrintFieldGroup Employee() => Group("Salarie", "Salarié",
        "La fiche du salarié.",
        F("Salarie.Matricule", "Matricule", PrintFieldKind.Text, "E0042"),
        F("Salarie.Nom", "Nom", PrintFieldKind.Text, "Bennani"),
        F("Salarie.Prenom", "Prénom", PrintFieldKind.Text, "Sara"),
        F("Salarie.NomComplet", "Prénom et nom", PrintFieldKind.Text, "Sara Bennani"),
        F("Salarie.Cin", "N° de la carte nationale d'identité", PrintFieldKind.Text, "CD654321"),
        F("Salarie.Cnss", "N° d'immatriculation CNSS", PrintFieldKind.Text, "7654321"),
        F("Salarie.DateNaissance", "Date de naissance", PrintFieldKind.Date, "14/03/1990"),
        F("Salarie.DateEntree", "Date d'entrée", PrintFieldKind.Date, "01/01/2020"),
        F("Salarie.Fonction", "Fonction", PrintFieldKind.Text, "Gestionnaire de paie"),
        F("Salarie.Service", "Service", PrintFieldKind.Text, "Paie"),
        F("Salarie.Adresse", "Adresse complète (sur plusieurs lignes)", PrintFieldKind.Text, "5, avenue Hassan II\n10000 Rabat"),
        F("Salarie.Contrat", "Type de contrat", PrintFieldKind.Text, "CDI"),
        F("Salarie.SituationFamiliale", "Situation familiale", PrintFieldKind.Text, "Mariée"),
        F("Salarie.PersonnesACharge", "Nombre de personnes à charge", PrintFieldKind.Number, "2"),
        F("Salarie.Banque", "Banque du salarié", PrintFieldKind.Text, "Banque Populaire"),
        F("Salarie.Rib", "RIB du salarié", PrintFieldKind.Text, "190 780 0001234567890123 45"),
        F("Salarie.Cimr", "Matricule CIMR (autres immatriculations)", PrintFieldKind.Text, "123456"),
        F("Salarie.CaisseComplementaire", "N° à la caisse complémentaire", PrintFieldKind.Text, "CC-998"),
        F("Salarie.Mutuelle", "N° de mutuelle", PrintFieldKind.Text, "MU-4411"));

    /// <summary>
    /// Payslip header. The two Condition fields are yes/no flags a template can test: EstBrouillon
    /// to print a draft mark until the payslip is validated, and ParametresAValider while the legal
    /// parameters used are not yet confirmed.
    /// </summary>
    private static PrintFieldGroup Payslip() => Group("Bulletin", "Bulletin",
        "Le bulletin imprimé.",
        F("Bulletin.Numero", "Numéro du bulletin", PrintFieldKind.Text, "BP-2026-11-0042"),
        F("Bulletin.Periode", "Période", PrintFieldKind.Text, "Novembre 2026"),
        F("Bulletin.Statut", "Statut", PrintFieldKind.Text, "Validé"),
        F("Bulletin.JoursPayes", "Jours payés", PrintFieldKind.Number, "26"),
        F("Bulletin.EstBrouillon", "Oui tant que le bulletin n'est pas validé (pour imprimer « BROUILLON »)", PrintFieldKind.Condition, "Non"),
        F("Bulletin.ParametresAValider", "Oui quand les paramètres légaux utilisés ne sont pas encore validés par un expert", PrintFieldKind.Condition, "Non"));

    /// <summary>
    /// Line table shared by the payslip and the simulation. The prefix is written into every field
    /// path, so both callers pass «Lignes» and get «Lignes.Libelle», «Lignes.Gain» and so on. Taux
    /// is a Number, not an Amount, because it holds a percentage or a day or hour rate, and its
    /// description allows it to be empty.
    /// </summary>
    private static PrintFieldGroup PayslipLines(string prefix, string title, bool blankRows)
    {
        // Only the payslip pads its table with blank rows to fill the page.
        var group = Rows(prefix, title,
            F($"{prefix}.Libelle", "Libellé de la rubrique", PrintFieldKind.Text, "Salaire de base"),
            F($"{prefix}.Base", "Base (jours payés ou heures pour le salaire de base)", PrintFieldKind.Amount, "9 500,00"),
            F($"{prefix}.Taux", "Taux : en % (CNSS, AMO, IR…), taux journalier ou horaire pour le salaire de base (vide quand il n'y en a pas)", PrintFieldKind.Number, "4,48"),
            F($"{prefix}.Gain", "Montant d'un gain", PrintFieldKind.Amount, "9 500,00"),
            F($"{prefix}.Retenue", "Montant d'une retenue", PrintFieldKind.Amount, "425,60"),
            F($"{prefix}.Information", "Montant d'une ligne d'information", PrintFieldKind.Amount, "1 200,00"),
            F($"{prefix}.Patronal", "Part patronale", PrintFieldKind.Amount, "855,00"));

        // With blankRows the group is copied with only Hint replaced, so the Repeated flags set by
        // Rows carry over. Without it the Row hint stands. The payslip passes true and the
        // simulation false.
        return blankRows
            ? group with
            {
                Hint = "Liste : placez ces champs dans une ligne de tableau, elle est répétée pour chaque élément. " +
                       "Hors d'un tableau ils restent vides. Gains d'abord, puis retenues ; " +
                       "des lignes vides complètent le tableau jusqu'à remplir la page.",
            }
            : group;
    }

    /// <summary>
    /// The sample values agree with each other. NetImposable 7 144,10 = Brut 10 450,00 −
    /// FraisProfessionnels 2 612,50 − Cotisations 693,40. TotalRetenues 1 505,70 = 693,40 +
    /// ImpotRevenu 812,30. Then 10 450,00 − 1 505,70 = 8 944,30, plus Arrondi 0,70, gives NetAPayer
    /// 8 945,00.
    /// </summary>
    private static PrintFieldGroup PayslipTotals() => Group("Totaux", "Totaux",
        "Les totaux du bulletin.",
        F("Totaux.Brut", "Salaire brut", PrintFieldKind.Amount, "10 450,00"),
        F("Totaux.BrutImposable", "Brut imposable", PrintFieldKind.Amount, "10 450,00"),
        F("Totaux.FraisProfessionnels", "Frais professionnels", PrintFieldKind.Amount, "2 612,50"),
        F("Totaux.Cotisations", "Cotisations salariales (CNSS, AMO, organismes)", PrintFieldKind.Amount, "693,40"),
        F("Totaux.NetImposable", "Net imposable", PrintFieldKind.Amount, "7 144,10"),
        F("Totaux.ImpotRevenu", "Impôt sur le revenu", PrintFieldKind.Amount, "812,30"),
        F("Totaux.TotalRetenues", "Total des retenues (avances comprises)", PrintFieldKind.Amount, "1 505,70"),
        F("Totaux.Arrondi", "Arrondi du net", PrintFieldKind.Amount, "0,70"),
        F("Totaux.NetAPayer", "Net à payer", PrintFieldKind.Amount, "8 945,00"),
        F("Totaux.EnLettres", "Net à payer en toutes lettres", PrintFieldKind.Text, "huit mille neuf cent quarante-cinq dirhams"),
        F("Totaux.ChargesPatronales", "Charges patronales", PrintFieldKind.Amount, "2 210,00"));

    /// <summary>
    /// Year-to-date figures. Per the hint they cover the validated payslips of the year before this
    /// one plus this one, so Bulletins counts the payslip being printed too.
    /// </summary>
    private static PrintFieldGroup Cumuls() => Group("Cumuls", "Cumuls de l'exercice",
        "Bulletins validés de l'exercice avant celui-ci, plus celui-ci.",
        F("Cumuls.Bulletins", "Nombre de bulletins", PrintFieldKind.Number, "11"),
        F("Cumuls.Jours", "Jours payés", PrintFieldKind.Number, "286"),
        F("Cumuls.SalaireBase", "Salaire de base", PrintFieldKind.Amount, "104 500,00"),
        F("Cumuls.Brut", "Salaire brut", PrintFieldKind.Amount, "114 950,00"),
        F("Cumuls.BrutImposable", "Brut imposable", PrintFieldKind.Amount, "114 950,00"),
        F("Cumuls.Cnss", "CNSS salariale", PrintFieldKind.Amount, "4 682,40"),
        F("Cumuls.Amo", "AMO salariale", PrintFieldKind.Amount, "2 586,40"),
        F("Cumuls.Cotisations", "Cotisations salariales", PrintFieldKind.Amount, "7 627,40"),
        F("Cumuls.FraisProfessionnels", "Frais professionnels", PrintFieldKind.Amount, "28 737,50"),
        F("Cumuls.NetImposable", "Net imposable", PrintFieldKind.Amount, "78 585,10"),
        F("Cumuls.ImpotRevenu", "Impôt sur le revenu", PrintFieldKind.Amount, "8 935,30"),
        F("Cumuls.Net", "Net payé", PrintFieldKind.Amount, "98 395,00"),
        F("Cumuls.ChargesPatronales", "Charges patronales", PrintFieldKind.Amount, "24 310,00"));

    /// <summary>
    /// Values are in days and may be fractional (1,5). The samples follow the stated rule: Droits
    /// 20,5 = Reliquat 4 + Acquis 16,5, and Solde 8,5 = 20,5 − Pris 12.
    /// </summary>
    private static PrintFieldGroup Leave() => Group("Conges", "Congés payés",
        "En jours, avec les règles du compteur de congés (Paie › Soldes de congés).",
        F("Conges.Reliquat", "Reliquat des exercices précédents", PrintFieldKind.Number, "4"),
        F("Conges.AcquisMois", "Acquis dans le mois", PrintFieldKind.Number, "1,5"),
        F("Conges.Acquis", "Acquis dans l'exercice", PrintFieldKind.Number, "16,5"),
        F("Conges.Droits", "Droits : reliquat + acquis", PrintFieldKind.Number, "20,5"),
        F("Conges.PrisMois", "Pris dans le mois", PrintFieldKind.Number, "0"),
        F("Conges.Pris", "Pris dans l'exercice", PrintFieldKind.Number, "12"),
        F("Conges.Solde", "Solde", PrintFieldKind.Number, "8,5"));

    /// <summary>
    /// Header shared by the four period statements. The prefix picks the path root: «Journal»,
    /// «Etat» (used by both the État de paie and the CNSS/AMO statement) and «Livre». The unit is
    /// spliced into the count's description, giving «Nombre de lignes (bulletin(s))» for every
    /// current caller. EstBrouillon is yes as soon as some payslip of the period is not validated.
    /// </summary>
    private static PrintFieldGroup Statement(string prefix, string title, string unit) => Group(prefix, title,
        "L'en-tête de l'état.",
        F($"{prefix}.Periode", "Période", PrintFieldKind.Text, "Novembre 2026"),
        F($"{prefix}.NombreBulletins", $"Nombre de lignes ({unit})", PrintFieldKind.Number, "42"),
        F($"{prefix}.EstBrouillon", "Oui quand certains bulletins ne sont pas encore validés", PrintFieldKind.Condition, "Non"));

    /// <summary>
    /// One row per employee. The samples tie out: Cotisations 693,40 + ImpotRevenu 812,30 + Autres
    /// 0,00 = 1 505,70, and Brut 10 450,00 minus that is 8 944,30, shown as Net 8 945,00 to match
    /// the payslip's rounded net.
    /// </summary>
    private static PrintFieldGroup JournalRows() => Rows("Salaries", "Salariés",
        F("Salaries.Matricule", "Matricule", PrintFieldKind.Text, "E0042"),
        F("Salaries.Nom", "Nom du salarié", PrintFieldKind.Text, "Sara Bennani"),
        F("Salaries.Jours", "Jours payés", PrintFieldKind.Number, "26"),
        F("Salaries.Brut", "Salaire brut", PrintFieldKind.Amount, "10 450,00"),
        F("Salaries.Cotisations", "Cotisations salariales", PrintFieldKind.Amount, "693,40"),
        F("Salaries.ImpotRevenu", "Impôt sur le revenu", PrintFieldKind.Amount, "812,30"),
        F("Salaries.Autres", "Autres retenues (CSS, avances)", PrintFieldKind.Amount, "0,00"),
        F("Salaries.Net", "Net à payer", PrintFieldKind.Amount, "8 945,00"));

    /// <summary>
    /// Period totals. Brut 421 300,00 − Cotisations 27 950,00 − ImpotRevenu 31 870,00 − Autres 1
    /// 200,00 = Net 360 280,00. ChargesPatronales plays no part in that subtraction.
    /// </summary>
    private static PrintFieldGroup JournalTotals() => Group("Totaux", "Totaux",
        "Totaux de la période.",
        F("Totaux.Brut", "Total brut", PrintFieldKind.Amount, "421 300,00"),
        F("Totaux.Cotisations", "Total des cotisations salariales", PrintFieldKind.Amount, "27 950,00"),
        F("Totaux.ImpotRevenu", "Total de l'impôt sur le revenu", PrintFieldKind.Amount, "31 870,00"),
        F("Totaux.Autres", "Total des autres retenues", PrintFieldKind.Amount, "1 200,00"),
        F("Totaux.Net", "Total net à payer", PrintFieldKind.Amount, "360 280,00"),
        F("Totaux.ChargesPatronales", "Charges patronales", PrintFieldKind.Amount, "89 100,00"));

    /// <summary>
    /// Wide row from base salary to net. Base 9 500,00 + HeuresSup 0,00 + Anciennete 475,00 +
    /// Indemnites 475,00 = Brut 10 450,00. Cnss 268,80 + Amo 235,13 + ImpotRevenu 812,30 + Autres
    /// 189,47 = 1 505,70, the journal row's deductions split further. The «Salaries» root is shared
    /// with the journal and CNSS rows, but each model only carries its own field set.
    /// </summary>
    private static PrintFieldGroup StateRows() => Rows("Salaries", "Salariés",
        F("Salaries.Matricule", "Matricule", PrintFieldKind.Text, "E0042"),
        F("Salaries.Nom", "Nom du salarié", PrintFieldKind.Text, "Sara Bennani"),
        F("Salaries.Jours", "Jours payés", PrintFieldKind.Number, "26"),
        F("Salaries.Base", "Salaire de base", PrintFieldKind.Amount, "9 500,00"),
        F("Salaries.HeuresSup", "Heures supplémentaires", PrintFieldKind.Amount, "0,00"),
        F("Salaries.Anciennete", "Prime d'ancienneté", PrintFieldKind.Amount, "475,00"),
        F("Salaries.Indemnites", "Indemnités et primes", PrintFieldKind.Amount, "475,00"),
        F("Salaries.Brut", "Salaire brut", PrintFieldKind.Amount, "10 450,00"),
        F("Salaries.BrutImposable", "Brut imposable", PrintFieldKind.Amount, "10 450,00"),
        F("Salaries.Cnss", "CNSS salariale", PrintFieldKind.Amount, "268,80"),
        F("Salaries.Amo", "AMO salariale", PrintFieldKind.Amount, "235,13"),
        F("Salaries.ImpotRevenu", "Impôt sur le revenu", PrintFieldKind.Amount, "812,30"),
        F("Salaries.Autres", "Autres retenues (organismes, CSS, avances)", PrintFieldKind.Amount, "189,47"),
        F("Salaries.Net", "Net à payer", PrintFieldKind.Amount, "8 945,00"));

    /// <summary>
    /// These totals group the deductions differently from the rows: they offer Cotisations and
    /// ImpotRevenu, with no separate CNSS, AMO or other-deduction total. The remaining figures
    /// repeat the journal samples, plus a base-salary total.
    /// </summary>
    private static PrintFieldGroup StateTotals() => Group("Totaux", "Totaux",
        "Totaux de la période.",
        F("Totaux.Base", "Total des salaires de base", PrintFieldKind.Amount, "385 000,00"),
        F("Totaux.Brut", "Total brut", PrintFieldKind.Amount, "421 300,00"),
        F("Totaux.Cotisations", "Total des cotisations salariales", PrintFieldKind.Amount, "27 950,00"),
        F("Totaux.ImpotRevenu", "Total de l'impôt sur le revenu", PrintFieldKind.Amount, "31 870,00"),
        F("Totaux.ChargesPatronales", "Charges patronales", PrintFieldKind.Amount, "89 100,00"),
        F("Totaux.Net", "Total net à payer", PrintFieldKind.Amount, "360 280,00"));

    /// <summary>
    /// One row per pay item, not per employee, so one employee spans several rows. Per the
    /// descriptions, Matricule and Nom are filled only on the employee's first row and Net only on
    /// the last. The model's description adds a blank row between two employees.
    /// </summary>
    private static PrintFieldGroup BookRows() => Rows("Rubriques", "Rubriques",
        F("Rubriques.Matricule", "Matricule (sur la première ligne du salarié)", PrintFieldKind.Text, "E0042"),
        F("Rubriques.Nom", "Nom du salarié (sur sa première ligne)", PrintFieldKind.Text, "Sara Bennani"),
        F("Rubriques.Libelle", "Libellé de la rubrique", PrintFieldKind.Text, "Salaire de base"),
        F("Rubriques.Base", "Base (jours payés ou heures pour le salaire de base)", PrintFieldKind.Amount, "9 500,00"),
        F("Rubriques.Taux", "Taux : en % (CNSS, AMO, IR…), taux journalier ou horaire pour le salaire de base", PrintFieldKind.Number, "4,48"),
        F("Rubriques.Gain", "Montant d'un gain", PrintFieldKind.Amount, "9 500,00"),
        F("Rubriques.Retenue", "Montant d'une retenue", PrintFieldKind.Amount, "425,60"),
        F("Rubriques.Information", "Montant d'une ligne d'information", PrintFieldKind.Amount, "1 200,00"),
        F("Rubriques.Patronal", "Part patronale", PrintFieldKind.Amount, "855,00"),
        F("Rubriques.Net", "Net à payer (sur la dernière ligne du salarié)", PrintFieldKind.Amount, "8 945,00"));

    /// <summary>
    /// Only four totals. TotalRetenues 61 020,00 covers every deduction, and 421 300,00 − 61 020,00
    /// = Net 360 280,00, the same net as the journal sample.
    /// </summary>
    private static PrintFieldGroup BookTotals() => Group("Totaux", "Totaux",
        "Totaux de la période.",
        F("Totaux.Brut", "Total brut", PrintFieldKind.Amount, "421 300,00"),
        F("Totaux.TotalRetenues", "Total des retenues", PrintFieldKind.Amount, "61 020,00"),
        F("Totaux.ChargesPatronales", "Charges patronales", PrintFieldKind.Amount, "89 100,00"),
        F("Totaux.Net", "Total net à payer", PrintFieldKind.Amount, "360 280,00"));

    /// <summary>
    /// Contributions per employee. BaseCnss is the capped base (6 000,00, against a 10 450,00 AMO
    /// base in the samples). CnssSalarie 268,80 is 4,48 % of that base, as in the simulation's step
    /// sample. Jours here counts days declared, not days paid.
    /// </summary>
    private static PrintFieldGroup SocialRows() => Rows("Salaries", "Salariés",
        F("Salaries.Matricule", "Matricule", PrintFieldKind.Text, "E0042"),
        F("Salaries.Nom", "Nom du salarié", PrintFieldKind.Text, "Sara Bennani"),
        F("Salaries.NumeroCnss", "N° d'immatriculation CNSS", PrintFieldKind.Text, "7654321"),
        F("Salaries.Jours", "Jours déclarés", PrintFieldKind.Number, "26"),
        F("Salaries.BaseCnss", "Base CNSS (plafonnée)", PrintFieldKind.Amount, "6 000,00"),
        F("Salaries.CnssSalarie", "CNSS part salariale", PrintFieldKind.Amount, "268,80"),
        F("Salaries.CnssPatronal", "CNSS part patronale", PrintFieldKind.Amount, "538,80"),
        F("Salaries.BaseAmo", "Base AMO", PrintFieldKind.Amount, "10 450,00"),
        F("Salaries.AmoSalarie", "AMO part salariale", PrintFieldKind.Amount, "235,13"),
        F("Salaries.AmoPatronal", "AMO part patronale", PrintFieldKind.Amount, "430,54"));

    /// <summary>
    /// Each Total field is the employee share plus the employer share: 11 289,60 + 22 629,60 =
    /// TotalCnss 33 919,20, and 9 480,00 + 17 360,00 = TotalAmo 26 840,00.
    /// </summary>
    private static PrintFieldGroup SocialTotals() => Group("Totaux", "Totaux",
        "Totaux de la période.",
        F("Totaux.BaseCnss", "Total des bases CNSS", PrintFieldKind.Amount, "252 000,00"),
        F("Totaux.CnssSalarie", "CNSS part salariale", PrintFieldKind.Amount, "11 289,60"),
        F("Totaux.CnssPatronal", "CNSS part patronale", PrintFieldKind.Amount, "22 629,60"),
        F("Totaux.TotalCnss", "Total CNSS à verser", PrintFieldKind.Amount, "33 919,20"),
        F("Totaux.AmoSalarie", "AMO part salariale", PrintFieldKind.Amount, "9 480,00"),
        F("Totaux.AmoPatronal", "AMO part patronale", PrintFieldKind.Amount, "17 360,00"),
        F("Totaux.TotalAmo", "Total AMO à verser", PrintFieldKind.Amount, "26 840,00"));

    /// <summary>
    /// Header of the transfer order. In the samples the counts add up to the statement count: 38
    /// transfers + 4 employees paid otherwise = 42. SansRib counts transfers that remain in the
    /// order without an employee RIB; those rows show «RIB manquant».
    /// </summary>
    private static PrintFieldGroup TransferOrder() => Group("Ordre", "Ordre",
        "L'en-tête de l'ordre de virement.",
        F("Ordre.Periode", "Période", PrintFieldKind.Text, "Novembre 2026"),
        F("Ordre.NombreVirements", "Nombre de virements", PrintFieldKind.Number, "38"),
        F("Ordre.PayesAutrement", "Salariés payés en espèces ou par chèque (absents de l'ordre)", PrintFieldKind.Number, "4"),
        F("Ordre.SansRib", "Virements sans RIB", PrintFieldKind.Number, "0"),
        F("Ordre.EstBrouillon", "Oui quand certains bulletins ne sont pas encore validés", PrintFieldKind.Condition, "Non"));

    /// <summary>
    /// One row per transfer. The order's only total, Totaux.Net, is declared inline with the model
    /// in Documents and built directly with false rather than through Group.
    /// </summary>
    private static PrintFieldGroup Transfers() => Rows("Virements", "Virements",
        F("Virements.Matricule", "Matricule", PrintFieldKind.Text, "E0042"),
        F("Virements.Nom", "Nom du salarié", PrintFieldKind.Text, "Sara Bennani"),
        F("Virements.Banque", "Banque du salarié", PrintFieldKind.Text, "Banque Populaire"),
        F("Virements.Rib", "RIB du salarié (« RIB manquant » s'il n'y en a pas)", PrintFieldKind.Text, "190 780 0001234567890123 45"),
        F("Virements.Montant", "Montant à virer", PrintFieldKind.Amount, "8 945,00"));

    /// <summary>
    /// Built with the constructor rather than Group because the field list is assembled. Nine
    /// wording and status fields are always present, and five salary fields are added when
    /// withSalary is true: 9 fields for the work certificate, 14 for the salary certificate.
    /// EstEnPoste and EstSorti are opposite flags on the exit date. Attestation.E's description
    /// shows it used inside a word. The EnQualite sample carries its own leading space, and the
    /// field is empty without a job or department.
    /// </summary>
    private static PrintFieldGroup Certificate(bool withSalary) => new(
        "Attestation",
        "Attestation",
        "Formules accordées au sexe du salarié et à sa situation.",
        false,
        new[]
        {
            F("Attestation.Civilite", "« Madame » ou « Monsieur »", PrintFieldKind.Text, "Madame"),
            F("Attestation.NeLe", "« née le » ou « né le »", PrintFieldKind.Text, "née le"),
            F("Attestation.Employe", "« employée » ou « employé »", PrintFieldKind.Text, "employée"),
            F("Attestation.Il", "« Elle » ou « Il »", PrintFieldKind.Text, "Elle"),
            F("Attestation.E", "« e » pour une salariée, rien pour un salarié (intéressé{{Attestation.E}})", PrintFieldKind.Text, "e"),
            F("Attestation.EnQualite", "« en qualité de … (service …) » d'après la fiche, vide sans fonction ni service", PrintFieldKind.Text, " en qualité de Comptable (service Finances)"),
            F("Attestation.EstEnPoste", "Oui quand le salarié n'a pas de date de sortie", PrintFieldKind.Condition, "Oui"),
            F("Attestation.EstSorti", "Oui quand le salarié a une date de sortie", PrintFieldKind.Condition, "Non"),
            F("Attestation.DateSortie", "Date de sortie", PrintFieldKind.Date, "31/10/2026"),
        }.Concat(!withSalary ? Array.Empty<PrintField>() : new[]
        {
            F("Attestation.SalaireBase", "Salaire de base actuel", PrintFieldKind.Amount, "9 500,00"),
            F("Attestation.Brut", "Salaire brut (dernier bulletin validé)", PrintFieldKind.Amount, "10 450,00"),
            F("Attestation.Net", "Net à payer (dernier bulletin validé)", PrintFieldKind.Amount, "8 945,00"),
            F("Attestation.Periode", "Période du bulletin repris (vide pour une estimation)", PrintFieldKind.Text, "Octobre 2026"),
            F("Attestation.NetEstime", "Oui quand aucun bulletin n'est validé : montants simulés d'après le salaire de base", PrintFieldKind.Condition, "Non"),
        }).ToArray());

    /// <summary>
    /// Assumptions of a salary simulation, which can run without an employee (Salarie is then
    /// empty). Rubriques puts the added allowances on one text line instead of a table.
    /// ParametresAValider flags legal parameters that are not validated, like the payslip's flag.
    /// </summary>
    private static PrintFieldGroup Simulation() => Group("Simulation", "Simulation",
        "Les hypothèses de la simulation.",
        F("Simulation.Salarie", "Salarié (vide pour une simulation sans salarié)", PrintFieldKind.Text, "Sara Bennani"),
        F("Simulation.Mois", "Mois simulé", PrintFieldKind.Text, "Novembre 2026"),
        F("Simulation.Demande", "Ce qui a été demandé", PrintFieldKind.Text, "salaire de base de 9 500,00 DH, pour trouver le net"),
        F("Simulation.Contrat", "Type de contrat", PrintFieldKind.Text, "CDI"),
        F("Simulation.Profil", "Profil de paie", PrintFieldKind.Text, "Profil standard"),
        F("Simulation.PersonnesACharge", "Personnes à charge", PrintFieldKind.Number, "2"),
        F("Simulation.Parametres", "Jeu de paramètres légaux utilisé", PrintFieldKind.Text, "MA-2026"),
        F("Simulation.ParametresAValider", "Oui quand ces paramètres ne sont pas validés", PrintFieldKind.Condition, "Non"),
        F("Simulation.Rubriques", "Indemnités ajoutées, sur une ligne", PrintFieldKind.Text, "Prime de transport 500,00"));

    /// <summary>
    /// Repeated rows, one per calculation step, with a text column explaining the amount. The
    /// sample «4,48 % de 6 000,00 (plafond)» gives Montant 268,80.
    /// </summary>
    private static PrintFieldGroup Steps() => Rows("Etapes", "Étapes du calcul",
        F("Etapes.Libelle", "Étape", PrintFieldKind.Text, "CNSS"),
        F("Etapes.Calcul", "Comment le montant est calculé", PrintFieldKind.Text, "4,48 % de 6 000,00 (plafond)"),
        F("Etapes.Montant", "Montant", PrintFieldKind.Amount, "268,80"));

    /// <summary>
    /// In the samples, CoutEmployeur is Brut plus ChargesPatronales: 10 450,00 + 2 210,00 = 12
    /// 660,00. NetAPayer and TotalRetenues repeat the payslip samples, and per its description
    /// SalaireBase is the base salary to record.
    /// </summary>
    private static PrintFieldGroup SimulationTotals() => Group("Totaux", "Totaux",
        "Les totaux de la simulation.",
        F("Totaux.SalaireBase", "Salaire de base à enregistrer", PrintFieldKind.Amount, "9 500,00"),
        F("Totaux.Brut", "Salaire brut", PrintFieldKind.Amount, "10 450,00"),
        F("Totaux.TotalRetenues", "Total des retenues", PrintFieldKind.Amount, "1 505,70"),
        F("Totaux.NetAPayer", "Net à payer", PrintFieldKind.Amount, "8 945,00"),
        F("Totaux.ChargesPatronales", "Charges patronales", PrintFieldKind.Amount, "2 210,00"),
        F("Totaux.CoutEmployeur", "Coût employeur", PrintFieldKind.Amount, "12 660,00"));
}
