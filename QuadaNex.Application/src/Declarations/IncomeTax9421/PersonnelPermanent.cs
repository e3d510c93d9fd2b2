/*
 * Holds one PersonnelPermanent row for XML export, with nested code references and an optional
 * list of exempt elements. Two dates are kept as nullable DateTime in XmlIgnore properties and
 * reach XmlSerializer through string properties that format them. An unset date therefore becomes
 * an empty element rather than a minimum DateTime. Idemntity is also ignored by the serializer.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace QuadaNex.Application.Declarations.IncomeTax9421
{
    public class PersonnelPermanent : IControlBase
    {
        public string nom { get; set; }

        public string prenom { get; set; }

        public string adressePersonnelle { get; set; }

        public string numCNI { get; set; }

        public string numCE { get; set; }

        public string numPPR { get; set; }

        public string numCNSS { get; set; }

        public string ifu { get; set; }

        public double salaireBaseAnnuel { get; set; }

        public double mtBrutTraitementSalaire { get; set; }

        public int periode { get; set; }

        public double mtExonere { get; set; }

        public double mtEcheances { get; set; }

        public int nbrReductions { get; set; }

        public double mtIndemnite { get; set; }

        public double mtAvantages { get; set; }

        public double mtRevenuBrutImposable { get; set; }

        public double mtFraisProfess { get; set; }

        public double mtCotisationAssur { get; set; }

        public double mtAutresRetenues { get; set; }

        public double mtRevenuNetImposable { get; set; }

        public double mtTotalDeduction { get; set; }

        public double irPreleve { get; set; }

        public bool casSportif { get; set; }

        public string numMatricule { get; set; }

        /// <summary>
        /// Set this property, not datePermis; it is the only storage for the date.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public DateTime? datePermisEdit { get; set; }

        /// <summary>
        /// XmlSerializer only writes public properties that have both a getter and a setter, which
        /// is why the empty setter is there. It discards the value read back, so deserializing
        /// leaves datePermisEdit null.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute("datePermis")]
        public string datePermis
        {
            get
            {
                // Null yields an empty string, written as an empty datePermis element; otherwise
                // the value is formatted as a four-digit year, month and day joined by hyphens.
                if (datePermisEdit == null) return string.Empty;
                else
                {
                    return datePermisEdit.Value.ToString("yyyy-MM-dd");
                }
            }
            set
            {

            }
        }


        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public DateTime? dateAutorisationEdit { get; set; }

        /// <summary>
        /// Same pattern as datePermis, backed by dateAutorisationEdit.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute("dateAutorisation")]
        public string dateAutorisation
        {
            get
            {
                if (dateAutorisationEdit == null) return string.Empty;
                else
                {
                    return dateAutorisationEdit.Value.ToString("yyyy-MM-dd");
                }
            }
            set
            {

            }
        }

        public RefSituationFamiliale refSituationFamiliale { get; set; }

        public RefTaux refTaux { get; set; }

        /// <summary>
        /// Nullable and not initialized, so it stays null and is omitted unless the caller assigns
        /// a list; its items are written as ElementExonerePP elements.
        /// </summary>
        public List<ElementExonerePP>? listElementsExonere { get; set; }

        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public double Idemntity { get; set; }
    }

    public class RefSituationFamiliale {
        
        private string codeField;
        
        public string code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
    }

    public class RefTaux {
        public string code { get; set; }
    }
}
