/*
 * Describes one payment detail and its payment-means reference as XML-serializable objects;
 * VersementTraitementSalaire holds a list of these details. The properties only forward to private
 * fields, so totalVerse is stored, not computed, and nothing here checks it against principal,
 * penalite and majorations.
 */
using System;
using System.Xml.Serialization;

namespace QuadaNex.Application.Declarations.IncomeTax9421
{
    public class DetailPaiementTraitementSalaire
    {
        private string referenceField;

        /// <summary>
        /// All amounts are double and are always serialized, written with invariant formatting so
        /// that a dot separates the decimals.
        /// </summary>
        private double totalVerseField;

        private double principalField;

        private double penaliteField;

        private double majorationsField;

        private System.DateTime dateVersementField;

        private RefMoyenPaiement refMoyenPaiementField;

        private string numQuittanceField;

        public string reference
        {
            get
            {
                return this.referenceField;
            }
            set
            {
                this.referenceField = value;
            }
        }

        public double totalVerse
        {
            get
            {
                return this.totalVerseField;
            }
            set
            {
                this.totalVerseField = value;
            }
        }

        public double principal
        {
            get
            {
                return this.principalField;
            }
            set
            {
                this.principalField = value;
            }
        }

        public double penalite
        {
            get
            {
                return this.penaliteField;
            }
            set
            {
                this.penaliteField = value;
            }
        }

        public double majorations
        {
            get
            {
                return this.majorationsField;
            }
            set
            {
                this.majorationsField = value;
            }
        }

        /// <summary>
        /// Only the date part is written, in xs:date form; an unset value goes out as the minimum
        /// DateTime rather than being skipped.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime dateVersement
        {
            get
            {
                return this.dateVersementField;
            }
            set
            {
                this.dateVersementField = value;
            }
        }

        /// <summary>
        /// Nested object, so the XML shape is a refMoyenPaiement element containing a code element;
        /// when this is null, the whole element is omitted.
        /// </summary>
        public RefMoyenPaiement refMoyenPaiement
        {
            get
            {
                return this.refMoyenPaiementField;
            }
            set
            {
                this.refMoyenPaiementField = value;
            }
        }

        /// <summary>
        /// A null value leaves numQuittance out of the output, while an empty string writes an
        /// empty element.
        /// </summary>
        public string numQuittance
        {
            get
            {
                return this.numQuittanceField;
            }
            set
            {
                this.numQuittanceField = value;
            }
        }
    }

    /// <summary>
    /// Holds only a code string, whose element sits inside the refMoyenPaiement element of the
    /// payment detail.
    /// </summary>
    public class RefMoyenPaiement
    {
        private string codeField;

        public string code
        {
            get
            {
                return this.codeField;
            }
            set
            {
                this.codeField = value;
            }
        }
    }
}
