using QuadaNex.Application.Dto;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Wpf.Services.Printing;

internal static partial class CertificatePrinting
{
    /// <summary>
    /// Les données des attestations : la fiche du salarié et les formules accordées à son sexe et
    /// à sa situation ; avec <paramref name="figures"/>, les montants de l'attestation de salaire
    /// (le salaire de base est ajouté par l'appelant).
    /// </summary>
    private static Dictionary<string, object?> Data(EmployeeDto employee, SalaryFigures? figures)
    {
        // Le contrat en vigueur aujourd'hui, sinon le dernier de la liste (comme pour le salaire).
        var contract = employee.Contracts.Where(c => c.StartDate <= DateTime.Today).OrderBy(c => c.StartDate).LastOrDefault()
                       ?? employee.Contracts.LastOrDefault();
        var female = employee.Sex == Sex.Female;
        var job = employee.JobTitle?.Trim();
        var department = employee.Department?.Trim();
        // « en qualité de Comptable (service Finances) » ; vide sans fonction ni service.
        var role = (string.IsNullOrEmpty(job) ? string.Empty : " en qualité de " + job)
                   + (string.IsNullOrEmpty(department) ? string.Empty
                       : string.IsNullOrEmpty(job) ? " au service " + department : " (service " + department + ")");

        var certificate = new Dictionary<string, object?>
        {
            ["Civilite"] = female ? "Madame" : "Monsieur",
            ["NeLe"] = female ? "née le" : "né le",
            ["Employe"] = female ? "employée" : "employé",
            ["Il"] = female ? "Elle" : "Il",
            ["E"] = female ? "e" : string.Empty,
            ["EnQualite"] = role,
            ["EstEnPoste"] = employee.TerminationDate is null,
            ["EstSorti"] = employee.TerminationDate is not null,
            ["DateSortie"] = employee.TerminationDate,
        };
        if (figures is not null)
        {
            certificate["Brut"] = figures.Gross;
            certificate["Net"] = figures.Net;
            certificate["Periode"] = figures.PeriodLabel;
            certificate["NetEstime"] = figures.IsEstimate;
        }

        return new Dictionary<string, object?>
        {
            ["Salarie"] = PrintData.Employee(employee, contract?.Type),
            ["Attestation"] = certificate,
        };
    }
}
