/*
 * Provides earlier payslip layouts as builder factories: one full layout and one compact layout,
 * each in two variants that differ only in whether the details table draws lines between rows. The
 * public properties return arrays of factories. Each factory calls the matching private layout
 * method with true or false. That method assembles a fresh TemplateDocumentBuilder and passes it
 * through Details, which appends the details table after the header chain. Shared pieces such as
 * the company block and footer come from PrintTemplates.
 */
using Smartmill.Sdk.Reporting.Templates;

namespace QuadaNex.Client.Wpf.Services.Printing;

/// <summary>Mises en page antérieures du bulletin de paie, avec et sans filets entre les lignes.</summary>
internal static class PrintTemplateHistory
{
    /// <summary>
    /// Builds a new two-element array on every read: index 0 is the variant with row lines, index 1
    /// the one without. No builder is created until a factory is invoked.
    /// </summary>
    public static Func<TemplateDocumentBuilder>[] Payslip =>
    [
        () => Payslip41(true),
        () => Payslip41(false)
    ];

    /// <summary>
    /// Same order as Payslip: index 0 with row lines, index 1 without.
    /// </summary>
    public static Func<TemplateDocumentBuilder>[] CompactPayslip =>
    [
        () => CompactPayslip41(true),
        () => CompactPayslip41(false)
    ];

    /// <summary>
    /// Appends the details table to a builder that already holds the title and header blocks. The
    /// table therefore always sits between the header and whatever the caller chains next (spacing,
    /// totals, footer). rowLines is the only switch between the two table styles.
    /// </summary>
    private static TemplateDocumentBuilder Details(TemplateDocumentBuilder builder, bool rowLines, params TemplateTableColumn[] columns) =>
        rowLines ? builder.Table(columns) : builder.TableWithoutRowLines(columns);

    /// <summary>
    /// Full layout: company and employee blocks side by side at 50/50, the two status paragraphs,
    /// hire and payslip details, then a six-column lines table whose widths 34+14+8+15+15+14 add up
    /// to 100. It ends with seven totals, the last being net pay followed by the Devise field, then
    /// the amount-in-words paragraph and the company footer.
    /// </summary>
    private static TemplateDocumentBuilder Payslip41(bool rowLines) =>
        Details(new TemplateDocumentBuilder().Title("Bulletin de paie – {{Bulletin.Periode}}", "1F3864", true).Space(10)
                .Columns(PrintTemplates.CompanyBlock(50),
                    new TemplateColumn(50, true, new TemplateText("{{Salarie.NomComplet}}", true, 11),
                        "Matricule : {{Salarie.Matricule}}", "{{?Salarie.Fonction}}Fonction : {{Salarie.Fonction}}",
                        "{{?Salarie.Service}}Service : {{Salarie.Service}}", "{{?Salarie.Cin}}CIN : {{Salarie.Cin}}",
                        "{{?Salarie.Cnss}}N° CNSS : {{Salarie.Cnss}}")).Space(20)
                .Paragraph(new TemplateText("{{?Bulletin.EstBrouillon}}BROUILLON – bulletin non validé", true, 9, false, "C00000"), 4)
                .Paragraph(new TemplateText("{{?Bulletin.ParametresAValider}}Paramètres légaux non validés par un expert", false, 8, false, "C00000"), 4)
                .Columns(new TemplateColumn(50, false, "Date d'entrée : {{Salarie.DateEntree:dd/MM/yyyy}}",
                        "{{?Salarie.Contrat}}Contrat : {{Salarie.Contrat}}", "{{?Salarie.SituationFamiliale}}Situation familiale : {{Salarie.SituationFamiliale}}"),
                    new TemplateColumn(50, false, "Bulletin n° {{Bulletin.Numero}}", "Jours payés : {{Bulletin.JoursPayes:0.##}}",
                        "Personnes à charge : {{Salarie.PersonnesACharge}}")).Space(15),
                rowLines,
                new TemplateTableColumn("Rubrique", "{{Lignes.Libelle}}", 34, false),
                new TemplateTableColumn("Base", "{{Lignes.Base:N2}}", 14, true),
                new TemplateTableColumn("Taux %", "{{Lignes.Taux:0.##}}", 8, true),
                new TemplateTableColumn("Gains", "{{Lignes.Gain:N2}}", 15, true),
                new TemplateTableColumn("Retenues", "{{Lignes.Retenue:N2}}", 15, true),
                new TemplateTableColumn("Part patronale", "{{Lignes.Patronal:N2}}", 14, true)).Space(10)
            .Totals(45, new TemplateTotal("Salaire brut", "{{Totaux.Brut:N2}}"),
                new TemplateTotal("Salaire brut imposable", "{{Totaux.BrutImposable:N2}}"),
                new TemplateTotal("Frais professionnels", "{{Totaux.FraisProfessionnels:N2}}"),
                new TemplateTotal("Net imposable", "{{Totaux.NetImposable:N2}}"),
                new TemplateTotal("Total des retenues", "{{Totaux.TotalRetenues:N2}}"),
                new TemplateTotal("Charges patronales", "{{Totaux.ChargesPatronales:N2}}"),
                new TemplateTotal(new TemplateText("Net à payer", true, 9), new TemplateText("{{Totaux.NetAPayer:N2}} {{Devise}}", true, 9))).Space(10)
            .Paragraph("Arrêté le présent bulletin à la somme de : {{Totaux.EnLettres}}", 4)
            .Paragraph(new TemplateText("Pour vous aider à faire valoir vos droits, conservez ce bulletin sans limitation de durée.", false, 8, false, "6B7280"), 4)
            .Footer(PrintTemplates.CompanyFooter);

    /// <summary>
    /// Compact layout: the same header shape with fewer employee lines, a single draft paragraph,
    /// and the payslip number and paid days merged into one line. Its three-column table (52+24+24
    /// = 100) drops base, rate and employer share. Only gross, deductions and net totals remain,
    /// and there is no amount-in-words paragraph.
    /// </summary>
    private static TemplateDocumentBuilder CompactPayslip41(bool rowLines) =>
        Details(new TemplateDocumentBuilder().Title("Bulletin de paie – {{Bulletin.Periode}}", "1F3864", true).Space(6)
                .Columns(PrintTemplates.CompanyBlock(50),
                    new TemplateColumn(50, true, new TemplateText("{{Salarie.NomComplet}}", true, 11),
                        "Matricule : {{Salarie.Matricule}}", "{{?Salarie.Fonction}}Fonction : {{Salarie.Fonction}}", "{{?Salarie.Cnss}}N° CNSS : {{Salarie.Cnss}}")).Space(8)
                .Paragraph(new TemplateText("{{?Bulletin.EstBrouillon}}BROUILLON – bulletin non validé", true, 9, false, "C00000"), 4)
                .Paragraph("Bulletin n° {{Bulletin.Numero}} · Jours payés : {{Bulletin.JoursPayes:0.##}}", 4).Space(6),
                rowLines,
                new TemplateTableColumn("Rubrique", "{{Lignes.Libelle}}", 52, false),
                new TemplateTableColumn("Gains", "{{Lignes.Gain:N2}}", 24, true),
                new TemplateTableColumn("Retenues", "{{Lignes.Retenue:N2}}", 24, true)).Space(6)
            .Totals(45, new TemplateTotal("Salaire brut", "{{Totaux.Brut:N2}}"),
                new TemplateTotal("Total des retenues", "{{Totaux.TotalRetenues:N2}}"),
                new TemplateTotal(new TemplateText("Net à payer", true, 9), new TemplateText("{{Totaux.NetAPayer:N2}} {{Devise}}", true, 9))).Space(6)
            .Paragraph(new TemplateText("Pour vous aider à faire valoir vos droits, conservez ce bulletin sans limitation de durée.", false, 8, false, "6B7280"), 4)
            .Footer(PrintTemplates.CompanyFooter);
}
