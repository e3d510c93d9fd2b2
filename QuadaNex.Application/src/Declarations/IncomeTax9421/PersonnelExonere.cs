/*
 * Holds one PersonnelExonere row as auto-properties that XmlSerializer writes under their own
 * names. dateRecrutement is written date-only. The six double amounts and periode are value types,
 * so they always appear in the XML, while null strings are omitted. No amount is derived from
 * another here.
 */
using System;
using System.Xml.Serialization;

namespace QuadaNex.Application.Declarations.IncomeTax9421
{
    public class PersonnelExonere : IControlBase
    {
        public string nom { get; set; }

        public string prenom { get; set; }

        public string adressePersonnelle { get; set; }

        public string numCNI { get; set; }

        public string numCE { get; set; }

        public string numCNSS { get; set; }

        public string ifu { get; set; }

        [global::System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime dateRecrutement { get; set; }

        public double mtBrutTraitementSalaire { get; set; }

        public double mtIndemniteArgentNature { get; set; }

        public double mtIndemniteFraisPro { get; set; }

        public double mtRevenuBrutImposable { get; set; }

        public double mtRetenuesOperees { get; set; }

        public double mtRevenuNetImposable { get; set; }

        public int periode { get; set; }
    }
}
