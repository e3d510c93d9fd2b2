/*
 * Root object of the IncomeTax9421 declaration: header fields for the declarant and the fiscal
 * period, stored totals, and one list per kind of row, all written by XmlSerializer under the
 * property names. The constructor creates every list empty, so a new instance serializes each list
 * as an empty wrapper element instead of omitting it, and rows can be added without null checks.
 * The totals and counts are plain properties, and nothing in these classes derives them from the
 * lists, so whoever fills the lists must also set them. Each VersementTraitementSalaire in turn
 * carries its own payment details.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace QuadaNex.Application.Declarations.IncomeTax9421
{
    public class TraitementEtSalaire
    {
        public string identifiantFiscal { get; set; }

        public string nom { get; set; }

        public string prenom { get; set; }

        public string raisonSociale { get; set; }

        /// <summary>
        /// Both bounds of the fiscal period are written date-only; annee is stored separately and
        /// is not checked against them.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime exerciceFiscalDu { get; set; }

        [global::System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime exerciceFiscalAu { get; set; }

        public int annee { get; set; }

        public Commune commune { get; set; }

        public string adresse { get; set; }

        public string numeroCIN { get; set; }

        public string numeroCNSS { get; set; }

        public string numeroCE { get; set; }

        public string numeroRC { get; set; }

        public string identifiantTP { get; set; }

        public string numeroFax { get; set; }

        public string numeroTelephone { get; set; }

        public string email { get; set; }

        /// <summary>
        /// Counts are stored, not counted; effectifTotal is not checked against the sum of the
        /// other counts or against the list sizes.
        /// </summary>
        public int effectifTotal { get; set; }

        public int nbrPersoPermanent { get; set; }

        public int nbrPersoOccasionnel { get; set; }

        public int nbrStagiaires { get; set; }

        public double totalMtRevenuBrutImposablePP { get; set; }

        public double totalMtRevenuNetImposablePP { get; set; }

        public double totalMtTotalDeductionPP { get; set; }

        public double totalMtIrPrelevePP { get; set; }

        public double totalMtBrutSommesPO { get; set; }

        public double totalIrPrelevePO { get; set; }

        public double totalMtBrutTraitSalaireSTG { get; set; }

        public double totalMtBrutIndemnitesSTG { get; set; }

        public double totalMtRetenuesSTG { get; set; }

        public double totalMtRevenuNetImpSTG { get; set; }

        public double totalSommePayeRTS { get; set; }

        public double totalmtAnuuelRevenuSalarial { get; set; }

        public double totalmtAbondement { get; set; }


        public double montantPermanent { get; set; }

        public double montantOccasionnel { get; set; }

        public double montantStagiaire { get; set; }

        public string referenceDeclaration { get; set; }

        public List<PersonnelPermanent> listPersonnelPermanent { get; set; }

        public List<PersonnelOccasionnel> listPersonnelOccasionnel { get; set; }

        public List<Stagiaire> listStagiaires { get; set; }

        public List<Doctorant> listDoctorants { get; set; }

        public List<Beneficiaire> listBeneficiaires { get; set; }

        public List<BeneficiairePlanEpargne> listBeneficiairesPlanEpargne { get; set; }

        public List<PersonnelExonere> listPersonnelExonere { get; set; }

        public List<PersonnelExonere5725> listPersonnelExonere5725 { get; set; }

        /// <summary>
        /// Items are named VersementTraitementSalaire, and IsNullable=false means a null entry is
        /// not written as an xsi:nil element.
        /// </summary>
        [global::System.Xml.Serialization.XmlArrayItemAttribute("VersementTraitementSalaire", IsNullable=false)]
        public List<VersementTraitementSalaire> listVersements { get; set; }

        //additionnal sum
        public double totalMtIndemniteFraisProPE5725 { get; set; }

        public double totalMtRevenuBrutImposablePE5725 { get; set; }

        public double totalMtRetenuesOpereesPE5725 { get; set; }

        public double totalMtRevenuNetImposablePE5725 { get; set; }

        /// <summary>
        /// Initializes all nine list properties, so none of them is null after construction.
        /// </summary>
        public TraitementEtSalaire()
        {
            listPersonnelPermanent = new List<PersonnelPermanent>();
            listStagiaires = new List<Stagiaire>();
            listPersonnelOccasionnel = new List<PersonnelOccasionnel>();
            listPersonnelExonere = new List<PersonnelExonere>();

            listPersonnelExonere5725 = new List<PersonnelExonere5725>();
            listDoctorants = new List<Doctorant>();
            listBeneficiaires = new List<Beneficiaire>();
            listBeneficiairesPlanEpargne = new List<BeneficiairePlanEpargne>();
            listVersements = new List<VersementTraitementSalaire>();
        }
    }

    public class VersementTraitementSalaire
    {
        public int mois { get; set; }

        public double totalVersement { get; set; }

        /// <summary>
        /// Written date-only under the name dateDerniereVersment, spelled as the property is.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime dateDerniereVersment { get; set; }

        /// <summary>
        /// Not initialized, so it is null until assigned and is then omitted from the XML; create
        /// the list before adding items.
        /// </summary>
        public List<DetailPaiementTraitementSalaire> listDetailPaiement { get; set; }
    }
}
