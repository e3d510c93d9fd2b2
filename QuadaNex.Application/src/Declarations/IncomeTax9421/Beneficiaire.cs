/*
 * Holds one beneficiary row of the IncomeTax9421 declaration as a plain XML-serializable object.
 * Each public property only reads or writes its private backing field, with no checks or derived
 * values. XmlSerializer names each element after its property, so renaming a property renames the
 * XML element. Strings left null are left out of the output. The int, double and DateTime
 * properties are value types and are always written, as 0 or the minimum DateTime when never set,
 * and the three dates are written date-only. TraitementEtSalaire holds these objects in its
 * listBeneficiaires.
 */
using System;
using System.Xml.Serialization;

namespace QuadaNex.Application.Declarations.IncomeTax9421
{
    public class Beneficiaire
    {
        /// <summary>
        /// The backing fields are plain storage, and the properties below add no validation, so any
        /// value, including null or a negative number, is kept as given.
        /// </summary>
        private string nomField;

        private string prenomField;

        private string adressePersonnelleField;

        private string numCNIField;

        private string numCEField;

        private string numCNSSField;

        private string ifuField;

        private string organismeField;

        /// <summary>
        /// Counts are int, so a count above int.MaxValue cannot be held, and a count with no
        /// element in the input reads as 0 rather than absent.
        /// </summary>
        private int nbrActionsAcquisesField;

        private int nbrActionsDistribueesField;

        /// <summary>
        /// Amounts are double, and XmlSerializer writes them with invariant formatting, so the
        /// decimal separator is a dot whatever the current culture; 1500.75 is written as 1500.75.
        /// </summary>
        private double prixAcquisitionField;

        private double valeurActionAttributionField;

        private double valeurActionLeveeOptionField;

        private double mtAbondementField;

        private int nbrActionsCedeesField;

        private double complementSalaireField;

        /// <summary>
        /// The DateTime fields also hold a time of day, but the date attributes on their properties
        /// discard it on output.
        /// </summary>
        private System.DateTime dateAttributionField;

        private System.DateTime dateLeveOptionField;

        private System.DateTime dateCessionField;

        /// <summary>
        /// The element name follows the property name exactly, including its case, so nom is
        /// written as a nom element.
        /// </summary>
        public string nom
        {
            get
            {
                return this.nomField;
            }
            set
            {
                this.nomField = value;
            }
        }

        public string prenom
        {
            get
            {
                return this.prenomField;
            }
            set
            {
                this.prenomField = value;
            }
        }

        public string adressePersonnelle
        {
            get
            {
                return this.adressePersonnelleField;
            }
            set
            {
                this.adressePersonnelleField = value;
            }
        }

        public string numCNI
        {
            get
            {
                return this.numCNIField;
            }
            set
            {
                this.numCNIField = value;
            }
        }

        public string numCE
        {
            get
            {
                return this.numCEField;
            }
            set
            {
                this.numCEField = value;
            }
        }

        public string numCNSS
        {
            get
            {
                return this.numCNSSField;
            }
            set
            {
                this.numCNSSField = value;
            }
        }

        public string ifu
        {
            get
            {
                return this.ifuField;
            }
            set
            {
                this.ifuField = value;
            }
        }

        public string organisme
        {
            get
            {
                return this.organismeField;
            }
            set
            {
                this.organismeField = value;
            }
        }

        public int nbrActionsAcquises
        {
            get
            {
                return this.nbrActionsAcquisesField;
            }
            set
            {
                this.nbrActionsAcquisesField = value;
            }
        }

        public int nbrActionsDistribuees
        {
            get
            {
                return this.nbrActionsDistribueesField;
            }
            set
            {
                this.nbrActionsDistribueesField = value;
            }
        }

        public double prixAcquisition
        {
            get
            {
                return this.prixAcquisitionField;
            }
            set
            {
                this.prixAcquisitionField = value;
            }
        }

        public double valeurActionAttribution
        {
            get
            {
                return this.valeurActionAttributionField;
            }
            set
            {
                this.valeurActionAttributionField = value;
            }
        }

        public double valeurActionLeveeOption
        {
            get
            {
                return this.valeurActionLeveeOptionField;
            }
            set
            {
                this.valeurActionLeveeOptionField = value;
            }
        }

        public double mtAbondement
        {
            get
            {
                return this.mtAbondementField;
            }
            set
            {
                this.mtAbondementField = value;
            }
        }

        public int nbrActionsCedees
        {
            get
            {
                return this.nbrActionsCedeesField;
            }
            set
            {
                this.nbrActionsCedeesField = value;
            }
        }

        public double complementSalaire
        {
            get
            {
                return this.complementSalaireField;
            }
            set
            {
                this.complementSalaireField = value;
            }
        }

        /// <summary>
        /// DataType="date" makes XmlSerializer write only the year, month and day in xs:date form
        /// and drop the time of day, so two values on the same day at different hours serialize the
        /// same way.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime dateAttribution
        {
            get
            {
                return this.dateAttributionField;
            }
            set
            {
                this.dateAttributionField = value;
            }
        }

        /// <summary>
        /// Same date-only mapping as dateAttribution; the element is named dateLeveOption, spelled
        /// as the property is.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime dateLeveOption
        {
            get
            {
                return this.dateLeveOptionField;
            }
            set
            {
                this.dateLeveOptionField = value;
            }
        }

        /// <summary>
        /// Same date-only mapping; because DateTime is not nullable, there is no way to leave this
        /// element out of the XML.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime dateCession
        {
            get
            {
                return this.dateCessionField;
            }
            set
            {
                this.dateCessionField = value;
            }
        }
    }
}
