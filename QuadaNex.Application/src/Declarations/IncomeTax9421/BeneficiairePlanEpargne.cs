/*
 * Holds one savings-plan beneficiary row as an XML-serializable object whose properties only pass
 * values to and from private fields. Besides its identity strings it carries a nested Commune, so
 * the XML has a commune element wrapping a code child. It also carries a plan number, an int
 * duration, a date-only opening date and two double amounts. TraitementEtSalaire collects these in
 * listBeneficiairesPlanEpargne; its totalmtAbondement and totalmtAnuuelRevenuSalarial properties
 * are stored separately and are not summed from here.
 */
using System;
using System.Xml.Serialization;

namespace QuadaNex.Application.Declarations.IncomeTax9421
{
    public class BeneficiairePlanEpargne
    {
        private string nomField;

        private string prenomField;

        private string adressePersonnelleField;

        private string numCNIField;

        private string numCEField;

        /// <summary>
        /// Null by default, and XmlSerializer then omits the commune element entirely rather than
        /// writing an empty one.
        /// </summary>
        private Commune communeField;

        private string numPlanField;

        /// <summary>
        /// Stored as a whole number with no unit or range check; when the element is missing, it
        /// deserializes as 0.
        /// </summary>
        private int dureeField;

        private System.DateTime dateOuvertureField;

        private double mtAbondementField;

        private double mtAnuuelRevenuSalarialField;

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

        public Commune commune
        {
            get
            {
                return this.communeField;
            }
            set
            {
                this.communeField = value;
            }
        }

        public string numPlan
        {
            get
            {
                return this.numPlanField;
            }
            set
            {
                this.numPlanField = value;
            }
        }

        public int duree
        {
            get
            {
                return this.dureeField;
            }
            set
            {
                this.dureeField = value;
            }
        }

        /// <summary>
        /// Written date-only, so the time part of the stored DateTime never reaches the XML.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime dateOuverture
        {
            get
            {
                return this.dateOuvertureField;
            }
            set
            {
                this.dateOuvertureField = value;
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

        /// <summary>
        /// The property name is used as the element name exactly as spelled, so changing the
        /// spelling would change the XML output.
        /// </summary>
        public double mtAnuuelRevenuSalarial
        {
            get
            {
                return this.mtAnuuelRevenuSalarialField;
            }
            set
            {
                this.mtAnuuelRevenuSalarialField = value;
            }
        }
    }
}
