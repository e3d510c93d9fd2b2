using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;

namespace QuadaNex.Client.Wpf.Services.Interfaces;

/// <summary>
/// Les états sociaux : l'IR de l'exercice, les ordonnancements IR, les bénéficiaires,
/// la déclaration CIMR et le bordereau damancom BDS.
/// </summary>
public interface IDeclarationService
{
    /// <summary>L'état IR de l'exercice.</summary>
    /// <param name="exerciceId">L'exercice.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>L'état.</returns>
    Task<IncomeTaxDeclarationDto> GetIncomeTaxDeclarationAsync(
        Guid exerciceId, CancellationToken cancellationToken = default);

    /// <summary>Les ordonnancements IR d'un exercice.</summary>
    /// <param name="exerciceId">L'exercice.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les ordonnancements.</returns>
    Task<IReadOnlyList<IncomeTaxPaymentDto>> GetIncomeTaxPaymentsAsync(
        Guid exerciceId, CancellationToken cancellationToken = default);

    /// <summary>Crée ou modifie un ordonnancement IR.</summary>
    /// <param name="command">La commande.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>L'ordonnancement.</returns>
    Task<IncomeTaxPaymentDto> SaveIncomeTaxPaymentAsync(
        SaveIncomeTaxPaymentCommand command, CancellationToken cancellationToken = default);

    /// <summary>Supprime un ordonnancement IR.</summary>
    /// <param name="id">L'ordonnancement.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    Task DeleteIncomeTaxPaymentAsync(
        Guid id, CancellationToken cancellationToken = default);

    /// <summary>Les bénéficiaires de l'exercice.</summary>
    /// <param name="exerciceId">L'exercice.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les bénéficiaires.</returns>
    Task<ExerciceBeneficiariesDto> GetExerciceBeneficiariesAsync(
        Guid exerciceId, CancellationToken cancellationToken = default);

    /// <summary>Sauvegarde les bénéficiaires d'un exercice.</summary>
    /// <param name="command">La commande.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les bénéficiaires sauvegardés.</returns>
    Task<ExerciceBeneficiariesDto> SaveExerciceBeneficiariesAsync(
        SaveExerciceBeneficiariesCommand command, CancellationToken cancellationToken = default);

    /// <summary>La déclaration CIMR d'un trimestre.</summary>
    /// <param name="year">L'année.</param>
    /// <param name="quarter">Le trimestre, de 1 à 4.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>La déclaration.</returns>
    Task<CimrDeclarationDto> GetCimrDeclarationAsync(
        int year, int quarter, CancellationToken cancellationToken = default);

    /// <summary>Le bordereau damancom BDS.</summary>
    /// <param name="preestablishedLines">Les lignes préétablies retenues.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le bordereau.</returns>
    Task<DamancomBdsDto> GetDamancomBdsAsync(
        IReadOnlyList<string> preestablishedLines, CancellationToken cancellationToken = default);
}
