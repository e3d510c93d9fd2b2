using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Client.Wpf.Services.Interfaces;

/// <summary>Les paramètres de la société et les barèmes légaux.</summary>
public interface IParametersService
{
    /// <summary>Les barèmes légaux.</summary>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les barèmes.</returns>
    Task<IReadOnlyList<LegalParametersDto>> GetLegalParametersAsync(CancellationToken cancellationToken = default);

    /// <summary>Enregistre un barème légal.</summary>
    /// <param name="command">La commande.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le barème enregistré.</returns>
    Task<LegalParametersDto> SaveLegalParametersAsync(
        SaveLegalParametersCommand command, CancellationToken cancellationToken = default);

    /// <summary>Valide un barème légal.</summary>
    /// <param name="id">L'identifiant du barème.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le barème.</returns>
    Task<LegalParametersDto> ValidateLegalParametersAsync(
        Guid id, CancellationToken cancellationToken = default);

    /// <summary>Les profils de paie.</summary>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les profils.</returns>
    Task<IReadOnlyList<ProfileDto>> GetProfilesAsync(CancellationToken cancellationToken = default);

    /// <summary>Crée ou modifie un profil.</summary>
    /// <param name="command">La commande.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le profil enregistré.</returns>
    Task<ProfileDto> SaveProfileAsync(SaveProfileCommand command, CancellationToken cancellationToken = default);

    /// <summary>Supprime un profil.</summary>
    /// <param name="id">L'identifiant du profil.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Une tâche asynchrone.</returns>
    Task DeleteProfileAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Les gabarits de gains.</summary>
    /// <param name="activeOnly">Vrai pour ne retenir que les gabarits actifs.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les gabarits.</returns>
    Task<IReadOnlyList<EarningDto>> GetEarningsAsync(
        bool activeOnly = false, CancellationToken cancellationToken = default);

    /// <summary>Crée ou modifie un gabarit de gain.</summary>
    /// <param name="command">La commande.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le gabarit enregistré.</returns>
    Task<EarningDto> SaveEarningAsync(
        SaveEarningCommand command, CancellationToken cancellationToken = default);

    /// <summary>Crée les gabarits de gains standard absents du référentiel.</summary>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le nombre de gabarits créés.</returns>
    Task<int> InitializeEarningsAsync(CancellationToken cancellationToken = default);

    /// <summary>Supprime un gabarit de gain.</summary>
    /// <param name="id">L'identifiant du gabarit.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns><see langword="true"/> s'il a été supprimé.</returns>
    Task<bool> DeleteEarningAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Les jours fériés.</summary>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les jours fériés.</returns>
    Task<IReadOnlyList<PublicHolidayDto>> GetPublicHolidaysAsync(CancellationToken cancellationToken = default);

    /// <summary>Enregistre un jour férié.</summary>
    /// <param name="command">La commande.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le jour enregistré.</returns>
    Task<PublicHolidayDto> SavePublicHolidayAsync(
        SavePublicHolidayCommand command, CancellationToken cancellationToken = default);

    /// <summary>Crée les jours fériés légaux absents.</summary>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le nombre de jours créés.</returns>
    Task<int> InitializeHolidaysAsync(CancellationToken cancellationToken = default);

    /// <summary>Supprime un jour férié.</summary>
    /// <param name="id">L'identifiant du jour.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Une tâche asynchrone.</returns>
    Task DeletePublicHolidayAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Les comptes comptables de la société.</summary>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les comptes.</returns>
    Task<IReadOnlyList<AccountingAccountDto>> GetAccountingAccountsAsync(
        CancellationToken cancellationToken = default);

    /// <summary>Crée les comptes comptables qui ne s'y trouvent pas encore.</summary>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le nombre de comptes créés.</returns>
    Task<int> InitializeAccountingAccountsAsync(
        CancellationToken cancellationToken = default);

    /// <summary>Enregistre les comptes comptables.</summary>
    /// <param name="command">La commande.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les comptes enregistrés.</returns>
    Task<IReadOnlyList<AccountingAccountDto>> SaveAccountingAccountsAsync(
        SaveAccountingAccountsCommand command, CancellationToken cancellationToken = default);

    /// <summary>Le référentiel de la société.</summary>
    /// <param name="kind">Le type d'élément, ou null pour tous.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les éléments.</returns>
    Task<IReadOnlyList<ReferenceItemDto>> GetReferenceItemsAsync(
        ReferenceKind? kind = null, CancellationToken cancellationToken = default);

    /// <summary>Crée ou modifie un élément du référentiel de la société.</summary>
    /// <param name="command">La commande.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>L'élément enregistré.</returns>
    Task<ReferenceItemDto> SaveReferenceItemAsync(
        SaveReferenceItemCommand command, CancellationToken cancellationToken = default);

    /// <summary>Importe le référentiel des communes.</summary>
    /// <param name="command">La commande.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le résultat de l'import.</returns>
    Task<ImportMunicipalitiesResultDto> ImportMunicipalitiesAsync(
        ImportMunicipalitiesCommand command, CancellationToken cancellationToken = default);

    /// <summary>Supprime un élément du référentiel de la société.</summary>
    /// <param name="id">L'identifiant de l'élément.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Une tâche asynchrone.</returns>
    Task DeleteReferenceItemAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Les fonds.</summary>
    /// <param name="activeOnly">Vrai pour ne retenir que les fonds actifs.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les fonds.</returns>
    Task<IReadOnlyList<FundDto>> GetFundsAsync(
        bool activeOnly = false, CancellationToken cancellationToken = default);

    /// <summary>Crée ou modifie un fonds.</summary>
    /// <param name="command">La commande.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Le fonds enregistré.</returns>
    Task<FundDto> SaveFundAsync(SaveFundCommand command, CancellationToken cancellationToken = default);

    /// <summary>Supprime un fonds.</summary>
    /// <param name="id">L'identifiant du fonds.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns><see langword="true"/> s'il a été supprimé.</returns>
    Task<bool> DeleteFundAsync(Guid id, CancellationToken cancellationToken = default);
}
