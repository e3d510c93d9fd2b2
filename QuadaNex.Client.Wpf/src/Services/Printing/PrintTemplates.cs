/*
 * Builds, writes, recognises and restores the standard Word templates for the print catalogue.
 * Each entry of Standards pairs a file name with a builder, and every lookup by name compares
 * case-insensitively against that table. EnsureDefaults writes the files a folder lacks.
 * IsUnchangedDefault rebuilds a layout and compares its bytes with the file on disk, and
 * RestoreDefault relies on that test to decide whether to back the file up before writing the
 * standard one again. FileOf, which tries .docx before .dotx, is shared by all these methods, and
 * added payslip models follow the "BulletinDePaie - Name" pattern. The private layout methods
 * describe each document with {{Prefix.Field}} placeholders that the data builders fill.
 */
using Smartmill.Sdk.Reporting.Templates;

namespace QuadaNex.Client.Wpf.Services.Printing;

/// <summary>
/// Les modèles Word standard, un par document du catalogue (<see cref="PrintFieldCatalog"/>) :
/// écrits dans le dossier de modèles de la société s'ils y manquent, reconnus tant qu'ils n'ont pas
/// été modifiés, rétablis à la demande. Les modèles de bulletin ajoutés s'appellent
/// « BulletinDePaie - Nom » et partent d'une copie du bulletin.
/// </summary>
public static class PrintTemplates
{
    /// <summary>
    /// The standard payslip name, which is also the stem of every added payslip model name and the
    /// last fallback in PayslipTemplates.
    /// </summary>
    private const string Payslip = "BulletinDePaie";
    /// <summary>
    /// Gives names such as "BulletinDePaie - Cadres". At 17 characters, it uses part of the
    /// 100-character limit that MaxNameLength sets for model names.
    /// </summary>
    private const string PayslipModelPrefix = Payslip + " - ";
    /// <summary>
    /// The subfolder of the templates folder where RestoreDefault copies an edited file before
    /// replacing it.
    /// </summary>
    private const string BackupFolder = "Sauvegardes";

    /// <summary>Longueur permise d'un nom de modèle (celle du modèle de bulletin d'un profil de paie).</summary>
    private const int MaxNameLength = 100;

    /// <summary>
    /// The order is significant: FileOf returns the first file that exists, so when a folder holds
    /// both a .docx and a .dotx under one name, the .docx wins.
    /// </summary>
    private static readonly string[] Extensions = [".docx", ".dotx"];

    /// <summary>
    /// Catalogue order is exposed by DefaultNames and followed by EnsureDefaults. The builders are
    /// delegates, so each call yields a fresh document. The two certificates share one layout and
    /// differ only in the withSalary flag.
    /// </summary>
    private static readonly (string Name, Func<TemplateDocumentBuilder> Build)[] Standards =
    [
        (Payslip, PayslipLayout),
        ("JournalDePaie", JournalLayout),
        ("EtatDePaie", StateLayout),
        ("LivreDePaie", BookLayout),
        ("EtatCnssAmo", SocialLayout),
        ("OrdreDeVirement", TransferLayout),
        ("AttestationDeTravail", () => CertificateLayout(withSalary: false)),
        ("AttestationDeSalaire", () => CertificateLayout(withSalary: true)),
        ("SimulationDeSalaire", SimulationLayout),
    ];

    /// <summary>Le dossier de modèles de la société en cours (posé par le service d'impression).</summary>
    public static string? Folder { get; set; }

    /// <summary>Les noms des modèles standard, dans l'ordre du catalogue.</summary>
    public static IEnumerable<string> DefaultNames => Standards.Select(s => s.Name);

    /// <summary>Le nom est celui d'un modèle standard (casse ignorée, comme les noms de fichiers).</summary>
    public static bool IsDefaultName(string name) =>
        Standards.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Le fichier d'un modèle dans le dossier (.docx d'abord, puis .dotx), ou null s'il n'y est pas.</summary>
    public static string? FileOf(string folder, string name) =>
        Extensions.Select(e => Path.Combine(folder, name + e)).FirstOrDefault(File.Exists);

    /// <summary>Écrit dans le dossier (créé au besoin) les modèles standard qui n'y sont pas.</summary>
    public static void EnsureDefaults(string folder)
    {
        // Creating an existing directory does nothing, so the method can run on every folder
        // change.
        Directory.CreateDirectory(folder);
        // Only missing templates are written; a file already present, edited or not, is left
        // untouched.
        foreach (var (name, build) in Standards)
        {
            // A template counts as present under either extension. An existing .dotx therefore
            // stops a .docx from being written next to it, and the new file always gets the .docx
            // extension.
            if (FileOf(folder, name) is null)
                build().Save(Path.Combine(folder, name + ".docx"));
        }
    }

    /// <summary>
    /// Le fichier est le modèle standard tel que le programme l'écrit, dans sa mise en page
    /// actuelle ou, pour le bulletin, dans l'une des précédentes. Un fichier illisible compte
    /// comme modifié.
    /// </summary>
    public static bool IsUnchangedDefault(string path, string name)
    {
        // FirstOrDefault on this array of value tuples returns a default tuple with a null Build
        // when no standard matches. That is why the test checks Build and not the tuple itself.
        var standard = Standards.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        // An unknown name is never a standard, so it reports as changed.
        if (standard.Build is null)
            return false;

        // The whole file is read into memory so it can be compared byte for byte with each
        // candidate layout.
        byte[] bytes;
        try
        {
            // The sharing flags let the read go through while another process holds the file open
            // for writing or deletion, for example while Word has the template open.
            using var source = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            using var memory = new MemoryStream();
            source.CopyTo(memory);
            bytes = memory.ToArray();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // RestoreDefault treats this result like an edit, so it tries to back the file up
            // before replacing it.
            return false;
        }

        // Only the current layout is a candidate here; the payslip adds its earlier layouts below.
        IEnumerable<Func<TemplateDocumentBuilder>> layouts = [standard.Build];
        // standard.Name comes from Standards, so this exact comparison matches whatever casing the
        // caller used.
        if (standard.Name == Payslip)
            layouts = layouts.Concat(PrintTemplateHistory.Payslip).Concat(PrintTemplateHistory.CompactPayslip);
        // Each candidate is rebuilt and serialised, and Any stops at the first match, trying the
        // current layout first. A match requires the builder to produce the same bytes on every
        // run. For example, a payslip file written by an earlier layout misses the current one but
        // matches an entry of PrintTemplateHistory, so it still counts as unchanged.
        return layouts.Any(layout => layout().ToArray().AsSpan().SequenceEqual(bytes));
    }

    /// <summary>
    /// Remet le modèle standard à la place du fichier du dossier. Un fichier modifié est d'abord
    /// copié dans le sous-dossier « Sauvegardes » ; rend le chemin de cette copie, ou null s'il
    /// n'y avait rien à garder.
    /// </summary>
    public static string? RestoreDefault(string folder, string name)
    {
        // Same case-insensitive lookup as IsUnchangedDefault. From here on standard.Name is used,
        // so a request for "bulletindepaie" writes "BulletinDePaie.docx".
        var standard = Standards.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        if (standard.Build is null)
            throw new InvalidOperationException($"« {name} » n'est pas un modèle standard.");

        // Stays null when there is no file or when the file is still the standard one, which tells
        // the caller there is no backup.
        string? saved = null;
        // Handles the file FileOf finds, which is the .docx when one exists and otherwise the
        // .dotx.
        if (FileOf(folder, standard.Name) is { } existing)
        {
            if (!IsUnchangedDefault(existing, standard.Name))
            {
                // Backups go into a folder next to the templates, created on first use.
                var backups = Path.Combine(folder, BackupFolder);
                Directory.CreateDirectory(backups);
                // The name adds the local time and keeps the original extension. For example,
                // "AttestationDeTravail.docx" becomes "Sauvegardes\AttestationDeTravail yyyy-MM-dd
                // HH-mm-ss.docx", with hyphens in the time because file names do not allow colons.
                saved = Path.Combine(backups,
                    $"{Path.GetFileNameWithoutExtension(existing)} {DateTime.Now:yyyy-MM-dd HH-mm-ss}{Path.GetExtension(existing)}");
                // File.Copy without the overwrite flag throws if the destination exists; the
                // seconds in the name keep successive backups apart.
                File.Copy(existing, saved);
            }

            // Un .dotx laissé en place garderait la main sur le .docx rétabli dans les dossiers qui n'ont que lui.
            File.Delete(existing);
        }

        // Always writes a .docx, whatever extension the replaced file had.
        standard.Build().Save(Path.Combine(folder, standard.Name + ".docx"));
        return saved;
    }

    /// <summary>
    /// Crée « BulletinDePaie - <paramref name="newName"/> » par copie de <paramref name="baseFile"/>
    /// (même extension) et rend son chemin.
    /// </summary>
    /// <exception cref="InvalidOperationException">Le nom est vide, n'est pas un nom de fichier ou est déjà pris.</exception>
    public static string CreatePayslipModel(string folder, string baseFile, string newName)
    {
        // A null name is treated like an empty one, and surrounding spaces are dropped before any
        // check.
        var suffix = (newName ?? string.Empty).Trim();
        if (suffix.Length == 0)
            throw new InvalidOperationException("Donnez un nom au nouveau modèle.");
        // The platform's list of forbidden characters is tested on the suffix only; the prefix is
        // known to be valid.
        if (suffix.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            throw new InvalidOperationException($"« {suffix} » ne peut pas servir de nom de fichier (caractères interdits : \\ / : * ? \" < > |).");

        // The limit applies to the full name, prefix included. The message gives the room left for
        // the suffix: 100 − 17 = 83 characters.
        var name = PayslipModelPrefix + suffix;
        if (name.Length > MaxNameLength)
            throw new InvalidOperationException($"Le nom du modèle est limité à {MaxNameLength - PayslipModelPrefix.Length} caractères.");
        // A model with this name under either extension blocks the creation, so two models cannot
        // differ only by extension.
        if (FileOf(folder, name) is not null)
            throw new InvalidOperationException($"Le modèle « {name} » existe déjà.");

        Directory.CreateDirectory(folder);
        // Keeps the extension of the base file, so copying a .dotx gives a .dotx model.
        var path = Path.Combine(folder, name + Path.GetExtension(baseFile));
        // File.Copy does not overwrite, and the FileOf check above has already ruled out an
        // existing file of this name.
        File.Copy(baseFile, path);
        return path;
    }

    /// <summary>
    /// Les modèles à essayer pour un bulletin, dans l'ordre : celui du profil de paie (tel quel,
    /// puis sous la forme « BulletinDePaie - Nom »), enfin le bulletin standard.
    /// </summary>
    public static string[] PayslipTemplates(string? profileModel)
    {
        // A null, empty or blank profile model falls back to the standard payslip alone.
        var model = profileModel?.Trim();
        if (string.IsNullOrEmpty(model))
            return [Payslip];
        // Duplicates are compared ignoring case. For example, "Cadres" gives "Cadres",
        // "BulletinDePaie - Cadres", "BulletinDePaie"; "BulletinDePaie - Cadres" gives
        // "BulletinDePaie - Cadres", "BulletinDePaie"; and "bulletindepaie" gives
        // "bulletindepaie", "BulletinDePaie - bulletindepaie", because the standard name collapses
        // into the first entry.
        return new[] { model, model.StartsWith(PayslipModelPrefix, StringComparison.OrdinalIgnoreCase) ? model : PayslipModelPrefix + model, Payslip }
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>Le bloc de la société en tête des documents : logo, raison sociale, adresse et identifiants.</summary>
    public static TemplateColumn CompanyBlock(int widthPercent) => new(widthPercent, false,
        "{{?Societe.Logo}}{{@Societe.Logo:4x2}}",
        new TemplateText("{{Societe.Nom}}", true, 11),
        "{{?Societe.Adresse}}{{Societe.Adresse}}",
        "{{?Societe.Telephone}}Tél. : {{Societe.Telephone}}",
        "{{?Societe.Ice}}ICE : {{Societe.Ice}}",
        "{{?Societe.Cnss}}N° CNSS : {{Societe.Cnss}}");

    /// <summary>Le pied de page des documents : la raison sociale et ses mentions légales.</summary>
    public static TemplateText[] CompanyFooter =>
    [
        new("{{Societe.Nom}}", false, 7, false, "6B7280"),
        new("{{?Societe.MentionsLegales}}{{Societe.MentionsLegales}}", false, 7, false, "6B7280"),
    ];

    // --- Mises en page standard ---------------------------------------------

    private static TemplateText Muted(string text) => new(text, false, 8, false, "6B7280");

    /// <summary>
    /// Bold text used for the draft banners of the payslip, the statements and the transfer order.
    /// </summary>
    private static TemplateText Warning(string text) => new(text, true, 9, false, "C00000");

    /// <summary>Le titre et l'en-tête communs aux états d'une période.</summary>
    private static TemplateDocumentBuilder StatementHeader(string title, string prefix) =>
        new TemplateDocumentBuilder().Title(title + " – {{" + prefix + ".Periode}}", "1F3864", true).Space(8)
            .Columns(CompanyBlock(60),
                new TemplateColumn(40, false, "Période : {{" + prefix + ".Periode}}",
                    "Bulletins : {{" + prefix + ".NombreBulletins}}", "Imprimé le {{DateImpression:dd/MM/yyyy}}")).Space(8)
            .Paragraph(Warning("{{?" + prefix + ".EstBrouillon}}BROUILLON – certains bulletins ne sont pas validés"), 4);

    /// <summary>
    /// The current payslip layout. IsUnchangedDefault compares files against its exact bytes, so
    /// any change here makes untouched payslip files count as edited unless the previous layout is
    /// kept in PrintTemplateHistory.Payslip or CompactPayslip. Row fields sit under Lignes, amounts
    /// under Totaux, and the yearly figures under Cumuls and Conges.
    /// </summary>
    private static TemplateDocumentBuilder PayslipLayout() =>
        new TemplateDocumentBuilder().Title("Bulletin de paie – {{Bulletin.Periode}}", "1F3864", true).Space(10)
            .Columns(CompanyBlock(50),
                new TemplateColumn(50, true, new TemplateText("{{Salarie.NomComplet}}", true, 11),
                    "Matricule : {{Salarie.Matricule}}", "{{?Salarie.Fonction}}Fonction : {{Salarie.Fonction}}",
                    "{{?Salarie.Service}}Service : {{Salarie.Service}}", "{{?Salarie.Cin}}CIN : {{Salarie.Cin}}",
                    "{{?Salarie.Cnss}}N° CNSS : {{Salarie.Cnss}}")).Space(16)
            .Paragraph(Warning("{{?Bulletin.EstBrouillon}}BROUILLON – bulletin non validé"), 4)
            .Paragraph(new TemplateText("{{?Bulletin.ParametresAValider}}Paramètres légaux non validés par un expert", false, 8, false, "C00000"), 4)
            .Columns(new TemplateColumn(50, false, "Date d'entrée : {{Salarie.DateEntree:dd/MM/yyyy}}",
                    "{{?Salarie.Contrat}}Contrat : {{Salarie.Contrat}}", "{{?Salarie.SituationFamiliale}}Situation familiale : {{Salarie.SituationFamiliale}}"),
                new TemplateColumn(50, false, "Bulletin n° {{Bulletin.Numero}}", "Jours payés : {{Bulletin.JoursPayes:0.##}}",
                    "Personnes à charge : {{Salarie.PersonnesACharge}}")).Space(12)
            .Table(
                new TemplateTableColumn("Rubrique", "{{Lignes.Libelle}}", 34),
                new TemplateTableColumn("Base", "{{Lignes.Base:N2}}", 14, true),
                new TemplateTableColumn("Taux", "{{Lignes.Taux:0.##}}", 8, true),
                new TemplateTableColumn("Gains", "{{Lignes.Gain:N2}}", 15, true),
                new TemplateTableColumn("Retenues", "{{Lignes.Retenue:N2}}", 15, true),
                new TemplateTableColumn("Part patronale", "{{Lignes.Patronal:N2}}", 14, true)).Space(10)
            .Totals(45, new TemplateTotal("Salaire brut", "{{Totaux.Brut:N2}}"),
                new TemplateTotal("Salaire brut imposable", "{{Totaux.BrutImposable:N2}}"),
                new TemplateTotal("Frais professionnels", "{{Totaux.FraisProfessionnels:N2}}"),
                new TemplateTotal("Net imposable", "{{Totaux.NetImposable:N2}}"),
                new TemplateTotal("Total des retenues", "{{Totaux.TotalRetenues:N2}}"),
                new TemplateTotal("Arrondi", "{{Totaux.Arrondi:N2}}"),
                new TemplateTotal("Charges patronales", "{{Totaux.ChargesPatronales:N2}}"),
                new TemplateTotal(new TemplateText("Net à payer", true), new TemplateText("{{Totaux.NetAPayer:N2}} {{Devise}}", true))).Space(10)
            .Columns(
                new TemplateColumn(50, true, new TemplateText("Cumuls de l'exercice", true, 9),
                    Muted("Brut : {{Cumuls.Brut:N2}}"), Muted("Net imposable : {{Cumuls.NetImposable:N2}}"),
                    Muted("Impôt sur le revenu : {{Cumuls.ImpotRevenu:N2}}"), Muted("Jours payés : {{Cumuls.Jours:0.##}}")),
                new TemplateColumn(50, true, new TemplateText("Congés payés (jours)", true, 9),
                    Muted("Droits : {{Conges.Droits:0.##}}"), Muted("Pris dans l'exercice : {{Conges.Pris:0.##}}"),
                    Muted("Solde : {{Conges.Solde:0.##}}"))).Space(10)
            .Paragraph("Arrêté le présent bulletin à la somme de : {{Totaux.EnLettres}}", 4)
            .Paragraph(Muted("Pour vous aider à faire valoir vos droits, conservez ce bulletin sans limitation de durée."), 4)
            .Footer(CompanyFooter);

    /// <summary>
    /// Header fields read the "Journal" prefix through StatementHeader, with one row per employee
    /// under Salaries. No older layouts are kept for this document, so editing it makes every
    /// existing untouched journal file count as edited.
    /// </summary>
    private static TemplateDocumentBuilder JournalLayout() =>
        StatementHeader("Journal de paie", "Journal")
            .Table(
                new TemplateTableColumn("Matricule", "{{Salaries.Matricule}}", 10),
                new TemplateTableColumn("Salarié", "{{Salaries.Nom}}", 24),
                new TemplateTableColumn("Jours", "{{Salaries.Jours:0.##}}", 7, true),
                new TemplateTableColumn("Brut", "{{Salaries.Brut:N2}}", 12, true),
                new TemplateTableColumn("Cotisations", "{{Salaries.Cotisations:N2}}", 12, true),
                new TemplateTableColumn("IR", "{{Salaries.ImpotRevenu:N2}}", 11, true),
                new TemplateTableColumn("Autres", "{{Salaries.Autres:N2}}", 11, true),
                new TemplateTableColumn("Net", "{{Salaries.Net:N2}}", 13, true)).Space(10)
            .Totals(45, new TemplateTotal("Total brut", "{{Totaux.Brut:N2}}"),
                new TemplateTotal("Cotisations salariales", "{{Totaux.Cotisations:N2}}"),
                new TemplateTotal("Impôt sur le revenu", "{{Totaux.ImpotRevenu:N2}}"),
                new TemplateTotal("Autres retenues", "{{Totaux.Autres:N2}}"),
                new TemplateTotal("Charges patronales", "{{Totaux.ChargesPatronales:N2}}"),
                new TemplateTotal(new TemplateText("Net à payer", true), new TemplateText("{{Totaux.Net:N2}} {{Devise}}", true)))
            .Footer(CompanyFooter);

    /// <summary>
    /// Uses the "Etat" prefix, which SocialLayout also uses, so both statements take their period,
    /// payslip count and draft flag from the same keys.
    /// </summary>
    private static TemplateDocumentBuilder StateLayout() =>
        StatementHeader("État de paie", "Etat")
            .Table(
                new TemplateTableColumn("Matricule", "{{Salaries.Matricule}}", 9),
                new TemplateTableColumn("Salarié", "{{Salaries.Nom}}", 17),
                new TemplateTableColumn("Jours", "{{Salaries.Jours:0.##}}", 6, true),
                new TemplateTableColumn("Base", "{{Salaries.Base:N2}}", 10, true),
                new TemplateTableColumn("Brut", "{{Salaries.Brut:N2}}", 10, true),
                new TemplateTableColumn("CNSS", "{{Salaries.Cnss:N2}}", 9, true),
                new TemplateTableColumn("AMO", "{{Salaries.Amo:N2}}", 9, true),
                new TemplateTableColumn("IR", "{{Salaries.ImpotRevenu:N2}}", 10, true),
                new TemplateTableColumn("Autres", "{{Salaries.Autres:N2}}", 9, true),
                new TemplateTableColumn("Net", "{{Salaries.Net:N2}}", 11, true)).Space(10)
            .Totals(45, new TemplateTotal("Salaires de base", "{{Totaux.Base:N2}}"),
                new TemplateTotal("Total brut", "{{Totaux.Brut:N2}}"),
                new TemplateTotal("Cotisations salariales", "{{Totaux.Cotisations:N2}}"),
                new TemplateTotal("Impôt sur le revenu", "{{Totaux.ImpotRevenu:N2}}"),
                new TemplateTotal("Charges patronales", "{{Totaux.ChargesPatronales:N2}}"),
                new TemplateTotal(new TemplateText("Net à payer", true), new TemplateText("{{Totaux.Net:N2}} {{Devise}}", true)))
            .Footer(CompanyFooter);

    /// <summary>
    /// One row per payslip line under Rubriques, each repeating the employee's number and name, in
    /// a table drawn without lines between rows.
    /// </summary>
    private static TemplateDocumentBuilder BookLayout() =>
        StatementHeader("Livre de paie", "Livre")
            .TableWithoutRowLines(
                new TemplateTableColumn("Matricule", "{{Rubriques.Matricule}}", 9),
                new TemplateTableColumn("Salarié", "{{Rubriques.Nom}}", 16),
                new TemplateTableColumn("Rubrique", "{{Rubriques.Libelle}}", 20),
                new TemplateTableColumn("Base", "{{Rubriques.Base:N2}}", 10, true),
                new TemplateTableColumn("Taux", "{{Rubriques.Taux:0.##}}", 6, true),
                new TemplateTableColumn("Gain", "{{Rubriques.Gain:N2}}", 10, true),
                new TemplateTableColumn("Retenue", "{{Rubriques.Retenue:N2}}", 10, true),
                new TemplateTableColumn("Patronal", "{{Rubriques.Patronal:N2}}", 9, true),
                new TemplateTableColumn("Net", "{{Rubriques.Net:N2}}", 10, true)).Space(10)
            .Totals(45, new TemplateTotal("Total brut", "{{Totaux.Brut:N2}}"),
                new TemplateTotal("Total des retenues", "{{Totaux.TotalRetenues:N2}}"),
                new TemplateTotal("Charges patronales", "{{Totaux.ChargesPatronales:N2}}"),
                new TemplateTotal(new TemplateText("Net à payer", true), new TemplateText("{{Totaux.Net:N2}} {{Devise}}", true)))
            .Footer(CompanyFooter);

    /// <summary>
    /// Two groups of totals, CNSS then AMO, each closed by a bold amount to pay. The totals block
    /// is 50 wide where the other statements use 45.
    /// </summary>
    private static TemplateDocumentBuilder SocialLayout() =>
        StatementHeader("État CNSS et AMO", "Etat")
            .Table(
                new TemplateTableColumn("Matricule", "{{Salaries.Matricule}}", 9),
                new TemplateTableColumn("Salarié", "{{Salaries.Nom}}", 17),
                new TemplateTableColumn("N° CNSS", "{{Salaries.NumeroCnss}}", 10),
                new TemplateTableColumn("Jours", "{{Salaries.Jours:0.##}}", 6, true),
                new TemplateTableColumn("Base CNSS", "{{Salaries.BaseCnss:N2}}", 10, true),
                new TemplateTableColumn("CNSS sal.", "{{Salaries.CnssSalarie:N2}}", 9, true),
                new TemplateTableColumn("CNSS pat.", "{{Salaries.CnssPatronal:N2}}", 9, true),
                new TemplateTableColumn("Base AMO", "{{Salaries.BaseAmo:N2}}", 11, true),
                new TemplateTableColumn("AMO sal.", "{{Salaries.AmoSalarie:N2}}", 9, true),
                new TemplateTableColumn("AMO pat.", "{{Salaries.AmoPatronal:N2}}", 10, true)).Space(10)
            .Totals(50, new TemplateTotal("Bases CNSS", "{{Totaux.BaseCnss:N2}}"),
                new TemplateTotal("CNSS part salariale", "{{Totaux.CnssSalarie:N2}}"),
                new TemplateTotal("CNSS part patronale", "{{Totaux.CnssPatronal:N2}}"),
                new TemplateTotal(new TemplateText("Total CNSS à verser", true), new TemplateText("{{Totaux.TotalCnss:N2}} {{Devise}}", true)),
                new TemplateTotal("AMO part salariale", "{{Totaux.AmoSalarie:N2}}"),
                new TemplateTotal("AMO part patronale", "{{Totaux.AmoPatronal:N2}}"),
                new TemplateTotal(new TemplateText("Total AMO à verser", true), new TemplateText("{{Totaux.TotalAmo:N2}} {{Devise}}", true)))
            .Footer(CompanyFooter);

    /// <summary>
    /// Builds its own header instead of using StatementHeader, because its right column shows the
    /// company's bank and RIB rather than the period and payslip count. The draft flag is read from
    /// Ordre and the rows from Virements.
    /// </summary>
    private static TemplateDocumentBuilder TransferLayout() =>
        new TemplateDocumentBuilder().Title("Ordre de virement – {{Ordre.Periode}}", "1F3864", true).Space(8)
            .Columns(CompanyBlock(60),
                new TemplateColumn(40, true, new TemplateText("Compte à débiter", true),
                    "{{?Societe.Banque}}{{Societe.Banque}}", "RIB : {{Societe.Rib}}")).Space(8)
            .Paragraph(Warning("{{?Ordre.EstBrouillon}}BROUILLON – certains bulletins ne sont pas validés"), 4)
            .Paragraph("Veuillez virer, par le débit de notre compte, les salaires de {{Ordre.Periode}} aux bénéficiaires ci-dessous "
                       + "({{Ordre.NombreVirements}} virement(s)).", 8)
            .Table(
                new TemplateTableColumn("Matricule", "{{Virements.Matricule}}", 12),
                new TemplateTableColumn("Bénéficiaire", "{{Virements.Nom}}", 26),
                new TemplateTableColumn("Banque", "{{Virements.Banque}}", 18),
                new TemplateTableColumn("RIB", "{{Virements.Rib}}", 28),
                new TemplateTableColumn("Montant", "{{Virements.Montant:N2}}", 16, true)).Space(10)
            .Totals(45, new TemplateTotal(new TemplateText("Total à virer", true), new TemplateText("{{Totaux.Net:N2}} {{Devise}}", true))).Space(20)
            .Columns(new TemplateColumn(50, false, "Fait le {{DateImpression:dd/MM/yyyy}}"),
                new TemplateColumn(50, false, "{{Societe.Signataire}}", "{{?Societe.FonctionSignataire}}{{Societe.FonctionSignataire}}",
                    Muted("Signature et cachet")))
            .Footer(CompanyFooter);

    /// <summary>
    /// One layout serves both certificates. The Attestation fields must match the keys that
    /// CertificatePrinting.Data builds: Civilite, NeLe, Employe, E, EnQualite, EstEnPoste,
    /// EstSorti, DateSortie and, with salary, Brut, Net, Periode and NetEstime. Data sets
    /// EstEnPoste and EstSorti as opposites, so the "est employé" and "a été employé" paragraphs
    /// are written as alternatives.
    /// </summary>
    private static TemplateDocumentBuilder CertificateLayout(bool withSalary)
    {
        // An empty 40-wide column keeps the company block in the left 60 of the page, matching the
        // statement headers.
        var builder = new TemplateDocumentBuilder()
            .Columns(CompanyBlock(60), new TemplateColumn(40, false)).Space(30)
            .Title(withSalary ? "Attestation de salaire" : "Attestation de travail", "1F3864", true).Space(20)
            .Paragraph("Nous soussignés, {{Societe.Nom}}, attestons que {{Attestation.Civilite}} {{Salarie.NomComplet}}, "
                       + "{{Attestation.NeLe}} {{Salarie.DateNaissance:dd/MM/yyyy}}, titulaire de la CIN n° {{Salarie.Cin}}, "
                       + "immatriculé{{Attestation.E}} à la CNSS sous le n° {{Salarie.Cnss}},", 6)
            .Paragraph("{{?Attestation.EstEnPoste}}est {{Attestation.Employe}} dans notre société depuis le "
                       + "{{Salarie.DateEntree:dd/MM/yyyy}}{{Attestation.EnQualite}}.", 6)
            .Paragraph("{{?Attestation.EstSorti}}a été {{Attestation.Employe}} dans notre société du "
                       + "{{Salarie.DateEntree:dd/MM/yyyy}} au {{Attestation.DateSortie:dd/MM/yyyy}}{{Attestation.EnQualite}}.", 6);
        // Only the salary certificate gets these paragraphs. SalaireBase is not among the keys
        // Data builds, since the caller adds it.
        if (withSalary)
        {
            // The {{!Attestation.NetEstime}} and {{?Attestation.NetEstime}} paragraphs read the
            // same flag with opposite markers, giving either the amounts of a named period or an
            // estimate.
            builder = builder
                .Paragraph("{{Attestation.Il}} perçoit un salaire de base mensuel de {{Attestation.SalaireBase:N2}} {{Devise}}.", 6)
                .Paragraph("{{!Attestation.NetEstime}}Pour {{Attestation.Periode}}, son salaire brut s'est élevé à {{Attestation.Brut:N2}} {{Devise}} "
                           + "et son net à payer à {{Attestation.Net:N2}} {{Devise}}.", 6)
                .Paragraph("{{?Attestation.NetEstime}}Son salaire brut est estimé à {{Attestation.Brut:N2}} {{Devise}} "
                           + "et son net à payer à {{Attestation.Net:N2}} {{Devise}}.", 6);
        }

        // The closing sentence adds the feminine ending through Attestation.E. The place, date and
        // signatory go in the right half, with an empty left column.
        return builder
            .Paragraph("La présente attestation est délivrée à l'intéressé{{Attestation.E}}, sur sa demande, pour servir et valoir ce que de droit.", 30)
            .Columns(new TemplateColumn(50, false),
                new TemplateColumn(50, false, "Fait à {{Societe.Ville}}, le {{DateImpression:dd/MM/yyyy}}",
                    new TemplateText("{{Societe.Signataire}}", true), "{{?Societe.FonctionSignataire}}{{Societe.FonctionSignataire}}"))
            .Footer(CompanyFooter);
    }

    /// <summary>
    /// The salary simulation reads the Simulation fields for its header, Lignes for the simulated
    /// payslip, Totaux for the amounts including employer cost, and Etapes for the step-by-step
    /// table, closing with a note that it is not a payslip.
    /// </summary>
    private static TemplateDocumentBuilder SimulationLayout() =>
        new TemplateDocumentBuilder().Title("Simulation de salaire – {{Simulation.Mois}}", "1F3864", true).Space(8)
            .Columns(CompanyBlock(50),
                new TemplateColumn(50, true, new TemplateText("{{?Simulation.Salarie}}{{Simulation.Salarie}}", true, 11),
                    "Demande : {{Simulation.Demande}}", "Contrat : {{Simulation.Contrat}}", "Profil : {{Simulation.Profil}}",
                    "Personnes à charge : {{Simulation.PersonnesACharge}}", "{{?Simulation.Rubriques}}Rubriques : {{Simulation.Rubriques}}",
                    "Paramètres légaux : {{Simulation.Parametres}}")).Space(8)
            .Paragraph(new TemplateText("{{?Simulation.ParametresAValider}}Paramètres légaux non validés par un expert", false, 8, false, "C00000"), 4)
            .Paragraph(new TemplateText("Bulletin simulé", true, 11), 4)
            .Table(
                new TemplateTableColumn("Rubrique", "{{Lignes.Libelle}}", 34),
                new TemplateTableColumn("Base", "{{Lignes.Base:N2}}", 14, true),
                new TemplateTableColumn("Taux", "{{Lignes.Taux:0.##}}", 8, true),
                new TemplateTableColumn("Gains", "{{Lignes.Gain:N2}}", 15, true),
                new TemplateTableColumn("Retenues", "{{Lignes.Retenue:N2}}", 15, true),
                new TemplateTableColumn("Part patronale", "{{Lignes.Patronal:N2}}", 14, true)).Space(10)
            .Totals(45, new TemplateTotal("Salaire de base", "{{Totaux.SalaireBase:N2}}"),
                new TemplateTotal("Salaire brut", "{{Totaux.Brut:N2}}"),
                new TemplateTotal("Total des retenues", "{{Totaux.TotalRetenues:N2}}"),
                new TemplateTotal(new TemplateText("Net à payer", true), new TemplateText("{{Totaux.NetAPayer:N2}} {{Devise}}", true)),
                new TemplateTotal("Charges patronales", "{{Totaux.ChargesPatronales:N2}}"),
                new TemplateTotal(new TemplateText("Coût employeur", true), new TemplateText("{{Totaux.CoutEmployeur:N2}} {{Devise}}", true))).Space(10)
            .Paragraph(new TemplateText("Le calcul pas à pas", true, 11), 4)
            .TableWithoutRowLines(
                new TemplateTableColumn("Étape", "{{Etapes.Libelle}}", 30),
                new TemplateTableColumn("Calcul", "{{Etapes.Calcul}}", 50),
                new TemplateTableColumn("Montant", "{{Etapes.Montant:N2}}", 20, true)).Space(8)
            .Paragraph(Muted("Simulation indicative, établie le {{DateImpression:dd/MM/yyyy}} : elle ne vaut pas bulletin de paie."), 4)
            .Footer(CompanyFooter);
}
