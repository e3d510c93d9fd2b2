/*
 * Holds one Doctorant row: five string properties and one double amount, each serialized as an
 * element named after its property.
 */
using System.Xml.Serialization;

namespace QuadaNex.Application.Declarations.IncomeTax9421
{
    public class Doctorant : IControlBase
    {
        public string nom { get; set; }

        public string prenom { get; set; }

        public string adressePersonnelle { get; set; }

        public string numCNI { get; set; }

        public string numCE { get; set; }

        public double mtBrutIndemnites { get; set; }
    }
}
