/*
 * Holds one Stagiaire row serialized under its property names: seven strings, four double amounts
 * and an int periode. The number fields are always written and null strings are omitted.
 */
using System.Xml.Serialization;

namespace QuadaNex.Application.Declarations.IncomeTax9421
{
    public class Stagiaire : IControlBase
    {
        public string nom { get; set; }

        public string prenom { get; set; }

        public string adressePersonnelle { get; set; }

        public string numCNI { get; set; }

        public string numCE { get; set; }

        public string numCNSS { get; set; }

        public string ifu { get; set; }

        public double mtBrutTraitementSalaire { get; set; }

        public double mtBrutIndemnites { get; set; }

        public double mtRetenues { get; set; }

        public double mtRevenuNetImposable { get; set; }

        public int periode { get; set; }
    }
}
