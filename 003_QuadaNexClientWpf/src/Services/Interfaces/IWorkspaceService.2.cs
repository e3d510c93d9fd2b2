using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;

namespace QuadaNex.Client.Wpf.Services.Interfaces;

/// <summary>
/// Les sociétés de l'installation et la société de travail courante.
/// </summary>
public interface IWorkspaceService
{
    /// <summary>Déclenché quand la société de travail change.</summary>
    event EventHandler CurrentCompanyChanged;

    /// <summary>La société de travail, nulle avant toute ouverture.</summary>
    CompanyDto? CurrentCompany { get; }

    /// <summary>Les sociétés.</summary>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>Les sociétés.</returns>
    Task<IReadOnlyList<CompanyDto>> GetCompaniesAsync(CancellationToken cancellationToken = default);

    /// <summary>Ouvre une société comme société de travail.</summary>
    /// <param name="companyId">La société.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>La société ouverte.</returns>
    Task<CompanyDto> OpenAsync(Guid companyId, CancellationToken cancellationToken = default);

    /// <summary>Enregistre les paramètres de la société ouverte.</summary>
    /// <param name="command">Les paramètres.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>La société, telle qu'enregistrée.</returns>
    Task<CompanyDto> UpdateCurrentAsync(
        UpdateCompanyCommand command, CancellationToken cancellationToken = default);

    /// <summary>Crée une société.</summary>
    /// <param name="request">La demande de création.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>La société créée.</returns>
    Task<CompanyDto> CreateAsync(NewCompanyRequest request, CancellationToken cancellationToken = default);

    /// <summary>Crée une société vierge.</summary>
    /// <param name="name">Le nom de la société.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>La société créée.</returns>
    Task<CompanyDto> CreateEmptyAsync(string name, CancellationToken cancellationToken = default);
}
