using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;

namespace QuadaNex.Client.Wpf.Services.Interfaces;

/// <summary>
/// The client's view of the open company file; CurrentCompany is null until a company is opened or
/// created.
/// </summary>
public interface IWorkspaceService
{
    CompanyDto? CurrentCompany { get; }

    event EventHandler? CurrentCompanyChanged;

    Task<IReadOnlyList<CompanyDto>> GetCompaniesAsync(CancellationToken cancellationToken = default);

    Task<CompanyDto> OpenAsync(Guid companyId, CancellationToken cancellationToken = default);

    Task<CompanyDto> UpdateCurrentAsync(UpdateCompanyCommand command, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates the company and its first fiscal year, and only then makes it current.
    /// </summary>
    Task<CompanyDto> CreateAsync(NewCompanyRequest request, CancellationToken cancellationToken = default);

    /// <summary>Crée une société vierge.</summary>
    /// <param name="name">Le nom de la société.</param>
    /// <param name="cancellationToken">Le jeton d'annulation.</param>
    /// <returns>La société créée.</returns>
    Task<CompanyDto> CreateEmptyAsync(string name, CancellationToken cancellationToken = default);
}

/// <summary>Dossier société minimal pour l'écran de bienvenue.</summary>
public sealed record NewCompanyRequest(
    string Name,
    string? IceNumber,
    string? CnssNumber,
    string? Phone,
    string? Email,
    string ExerciceLabel,
    DateTime ExerciceStart,
    DateTime ExerciceEnd);
