/*
 * Exports the company open in the current scope to one archive and returns it with a file name and
 * the info read back from it.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Application.Security;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

/// <summary>Export the open company to one archive.</summary>
public sealed record BackupCompanyCommand;

public sealed class BackupCompanyCommandHandler(
    ICompanyArchive archive,
    ICompanyRepository companies,
    ICompanyScopeProvider companyScope,
    SecuritySession session) : IHandler<BackupCompanyCommand, CompanyBackupDto>
{
    public async Task<CompanyBackupDto> HandleAsync(BackupCompanyCommand command, CancellationToken cancellationToken = default)
    {
        // Fails with a domain error when no company matches the scope's current id, so nothing is
        // exported.
        var company = await companies.GetByIdAsync(companyScope.CurrentCompanyId, cancellationToken)
            ?? throw new DomainException("Ouvrez le dossier à sauvegarder.");
        var content = await archive.ExportAsync(company.Id, session.Account?.UserName, cancellationToken);
        // The file name is built from the company's code, name and the local current time.
        return new(CompanyBackupSupport.FileName(company.Code, company.Name, DateTime.Now), content, archive.ReadInfo(content));
    }
}
