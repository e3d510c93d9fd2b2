/*
 * Holds one row with the same fields as PersonnelExonere plus two more dates, serialized under the
 * property names. The two classes share no base class here, so a change to one is not carried over
 * to the other.
 */
using System;
using System.Xml.Serialization;

namespace QuadaNex.Application.Declarations.IncomeTax9421
{
    public class PersonnelExonere5725 : IControlBase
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

        /// <summary>
        /// All three dates use the date-only mapping, and each is written even when unset, as the
        /// minimum DateTime, because DateTime is not nullable.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime dateNaissance { get; set; }

        [global::System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime datePerteEmploi { get; set; }

        public double mtBrutTraitementSalaire { get; set; }

        public double mtIndemniteArgentNature { get; set; }

        public double mtIndemniteFraisPro { get; set; }

        public double mtRevenuBrutImposable { get; set; }

        public double mtRetenuesOperees { get; set; }

        public double mtRevenuNetImposable { get; set; }

        public int periode { get; set; }
    }
}
