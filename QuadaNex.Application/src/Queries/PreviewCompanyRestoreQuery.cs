/*
 * Checks that backup bytes were supplied and reads the backup's info from them. It then passes
 * that info with the company repository to CompanyBackupSupport.PlanAsync to find the company the
 * restore would replace. It returns the info together with that company's id, name and code.
 */
using QuadaNex.Application.Commands;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Queries;

/// <summary>Prévisualise une restauration : contenu de la sauvegarde et dossier qu'elle remplacerait.</summary>
/// <param name="Content">Octets de la sauvegarde.</param>
public sealed record PreviewCompanyRestoreQuery(byte[] Content);

/// <summary>Calcule la prévisualisation d'une restauration avant confirmation.</summary>
public sealed class PreviewCompanyRestoreQueryHandler
    : IHandler<PreviewCompanyRestoreQuery, CompanyRestorePreviewDto>
{
    private readonly ICompanyArchive _archive;
    private readonly ICompanyRepository _companies;

    /// <summary>Initialise le gestionnaire.</summary>
    public PreviewCompanyRestoreQueryHandler(ICompanyArchive archive, ICompanyRepository companies)
    {
        _archive = archive;
        _companies = companies;
    }

    /// <inheritdoc />
    public async Task<CompanyRestorePreviewDto> HandleAsync(
        PreviewCompanyRestoreQuery query,
        CancellationToken cancellationToken = default)
    {
        // The pattern rejects both a null array and an empty one before anything is read.
        if (query.Content is not { Length: > 0 })
        {
            throw new DomainException("Choisissez le fichier du dossier à restaurer.");
        }

        // The info read here is both shown to the user and used to build the restore plan.
        CompanyBackupInfoDto backup = _archive.ReadInfo(query.Content);
        CompanyBackupSupport.RestorePlan plan = await CompanyBackupSupport
            .PlanAsync(backup, _companies, cancellationToken);

        // When no company would be replaced, Replaced is null and all three fields are null.
        return new CompanyRestorePreviewDto(backup, plan.Replaced?.Id, plan.Replaced?.Name, plan.Replaced?.Code);
    }
}
