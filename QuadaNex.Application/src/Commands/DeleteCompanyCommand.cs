/*
 * Deletes a company only after saving an archive of it. The company must be among the listed ones,
 * must not be the only one, and the typed name must match. The export is written to disk under the
 * database's default folder before the delete runs, so a failed write leaves the company in place.
 * The returned result carries the archive path.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Application.Security;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

/// <summary>Archives then deletes a company folder, on typed confirmation of its name.</summary>
public sealed record DeleteCompanyCommand(Guid Id, string ConfirmName);

public sealed class DeleteCompanyCommandHandler : IHandler<DeleteCompanyCommand, CompanyDeletionDto>
{
    private readonly ICompanyArchive _archive;
    private readonly ICompanyRepository _companies;
    private readonly IDatabaseMaintenance _database;
    private readonly SecuritySession _session;

    public DeleteCompanyCommandHandler(
        ICompanyArchive archive,
        ICompanyRepository companies,
        IDatabaseMaintenance database,
        SecuritySession session)
    {
        _archive = archive;
        _companies = companies;
        _database = database;
        _session = session;
    }

    public async Task<CompanyDeletionDto> HandleAsync(DeleteCompanyCommand command, CancellationToken cancellationToken = default)
    {
        var all = await _companies.ListAsync(cancellationToken);
        var company = all.FirstOrDefault(c => c.Id == command.Id)
            ?? throw new DomainException("Le dossier n'existe pas.");
        // Existence is checked first, so when only one company exists an unknown id reports a
        // missing folder, while the known id reports the last-folder refusal.
        if (all.Count < 2)
        {
            throw new DomainException("Le dernier dossier ne peut pas être supprimé : créez ou restaurez-en un autre d'abord.");
        }

        // Compares trimmed names, ignoring case in the current culture, so " acme " confirms
        // "ACME"; a null confirmation yields null and never matches.
        if (!string.Equals(command.ConfirmName?.Trim(), company.Name.Trim(), StringComparison.CurrentCultureIgnoreCase))
        {
            throw new DomainException("Pour confirmer, saisissez le nom du dossier : « " + company.Name + " ».");
        }

        // The user name passed to the export is null when the session has no signed-in account.
        var archive = await _archive.ExportAsync(company.Id, _session.Account?.UserName, cancellationToken);
        var folder = Path.Combine(_database.DefaultFolder, "Dossiers");
        Directory.CreateDirectory(folder);
        var archivePath = Path.Combine(folder, "avant-suppression " + CompanyBackupSupport.FileName(company.Code, company.Name, DateTime.Now));
        await File.WriteAllBytesAsync(archivePath, archive, cancellationToken);

        // Runs only after the archive file has been written.
        await _archive.DeleteAsync(company.Id, cancellationToken);
        return new CompanyDeletionDto(company.Id, company.Name, company.Code, archivePath);
    }
}
