/*
 * Holds one PersonnelOccasionnel row serialized under its property names; it has no periode and no
 * dates, only strings and two double amounts.
 */
using System.Xml.Serialization;

namespace QuadaNex.Application.Declarations.IncomeTax9421
{
    public class PersonnelOccasionnel : IControlBase
    {
        public string nom { get; set; }

        public string prenom { get; set; }

        public string adressePersonnelle { get; set; }

        public string numCNI { get; set; }

        public string numCE { get; set; }

        public string ifu { get; set; }

        public double mtBrutSommes { get; set; }

        public double irPreleve { get; set; }

        public string profession { get; set; }
    }
}
