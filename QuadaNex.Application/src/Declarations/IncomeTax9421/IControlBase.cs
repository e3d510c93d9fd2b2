/*
 * Declares four read-only strings: nom, prenom, adressePersonnelle and numCNI.
 */
namespace QuadaNex.Application.Declarations.IncomeTax9421;

public interface IControlBase
{
    string nom { get; }
    string prenom { get; }
    string adressePersonnelle { get; }
    string numCNI { get; }
}
