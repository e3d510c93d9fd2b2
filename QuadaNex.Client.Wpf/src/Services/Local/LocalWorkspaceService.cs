/*
 * Tracks the company currently open on the client and keeps the company scope selector pointed at
 * it. Opening, updating or creating a company sets CurrentCompany first and then raises
 * CurrentCompanyChanged, so listeners read the new value. CreateAsync runs two handlers in order:
 * the company command, then the exercise command. The exercise command needs the scope already
 * switched to the new company.
 */
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Application.Queries;
using QuadaNex.Client.Wpf.Services.Interfaces;
using QuadaNex.Domain.ValueObjects;

namespace QuadaNex.Client.Wpf.Services.Local;

internal sealed class LocalWorkspaceService(IHandlerInvoker invoker, ICompanyScopeSelector scopeSelector)
    : LocalServiceBase(invoker), IWorkspaceService
{
    public CompanyDto? CurrentCompany { get; private set; }

    public event EventHandler? CurrentCompanyChanged;

    public Task<IReadOnlyList<CompanyDto>> GetCompaniesAsync(CancellationToken cancellationToken = default) =>
        HandleAsync<GetCompaniesQuery, IReadOnlyList<CompanyDto>>(new GetCompaniesQuery(), cancellationToken);

    public async Task<CompanyDto> OpenAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        var companies = await GetCompaniesAsync(cancellationToken);
        // Looks the id up in the full company list; an unknown id throws before the scope or the
        // stored company changes.
        var company = companies.FirstOrDefault(c => c.Id == companyId)
                      ?? throw new InvalidOperationException("Ce dossier est introuvable.");
        // The scope is switched before CurrentCompany is set and the event is raised, so code
        // reacting to the event already works against the new company.
        scopeSelector.Select(company.Id);
        CurrentCompany = company;
        CurrentCompanyChanged?.Invoke(this, EventArgs.Empty);
        return company;
    }

    public async Task<CompanyDto> UpdateCurrentAsync(UpdateCompanyCommand command, CancellationToken cancellationToken = default)
    {
        // The scope selector is not touched here; only the stored company and the event are
        // refreshed.
        var company = await HandleAsync<UpdateCompanyCommand, CompanyDto>(command, cancellationToken);
        CurrentCompany = company;
        CurrentCompanyChanged?.Invoke(this, EventArgs.Empty);
        return company;
    }

    public async Task<CompanyDto> CreateAsync(NewCompanyRequest request, CancellationToken cancellationToken = default)
    {
        // The name is trimmed and blank optional fields become null through NullIfEmpty; every
        // other company field is sent as null.
        var company = await HandleAsync<CreateCompanyCommand, CompanyDto>(
            new CreateCompanyCommand(
                request.Name.Trim(),
                LegalStatus: null,
                IceNumber: NullIfEmpty(request.IceNumber),
                RcNumber: null,
                IfNumber: null,
                TpNumber: null,
                CnssNumber: NullIfEmpty(request.CnssNumber),
                Capital: null,
                BankAccount: null,
                Mobile: null,
                Phone: NullIfEmpty(request.Phone),
                Fax: null,
                Email: NullIfEmpty(request.Email),
                LogoPath: null,
                Address: null),
            cancellationToken);

        // Le scope doit viser la société nouvellement créée pour que l'exercice soit rattaché à celle-ci.
        var previous = CurrentCompany;
        scopeSelector.Select(company.Id);
        try
        {
            await HandleAsync<CreateExerciceCommand, ExerciceChangeDto>(
                    new CreateExerciceCommand(request.ExerciceLabel, request.ExerciceStart, request.ExerciceEnd),
                    cancellationToken);
        }
        catch
        {
            // La création de l'exercice a échoué : on annule le choix de la société pour éviter un état
            // incohérent (société active sans exercice) et on remonte l'erreur telle quelle.
            if (previous is not null)
                scopeSelector.Select(previous.Id);
            // If no company was open before, the scope stays on the new company after the failure.
            // On this path CurrentCompany and the event are left unchanged.
            throw;
        }

        // Reached only when both the company and the exercise commands succeed.
        CurrentCompany = company;
        CurrentCompanyChanged?.Invoke(this, EventArgs.Empty);
        return company;
    }

    public async Task<CompanyDto> CreateEmptyAsync(string name, CancellationToken cancellationToken = default)
    {
        // Sends null for every field except the trimmed name, and unlike CreateAsync it creates no
        // exercise.
        var company = await HandleAsync<CreateCompanyCommand, CompanyDto>(
            new CreateCompanyCommand(name.Trim(), null, null, null, null, null, null, null, null, null, null, null, null, null, null),
            cancellationToken);
        scopeSelector.Select(company.Id);
        CurrentCompany = company;
        CurrentCompanyChanged?.Invoke(this, EventArgs.Empty);
        return company;
    }

    /// <summary>
    /// Example: "  x " becomes "x", while null, "" and "   " become null.
    /// </summary>
    private static string? NullIfEmpty(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
