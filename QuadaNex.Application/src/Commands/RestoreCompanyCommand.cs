using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Application.Security;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Restores a company archive. When a company of the same code already exists, it is
/// replaced, after a safety copy of it is written into the database folder.
/// </summary>
public sealed record RestoreCompanyCommand(byte[] Content);

/// <summary>Handles <see cref="RestoreCompanyCommand"/>.</summary>
public sealed class RestoreCompanyCommandHandler : IHandler<RestoreCompanyCommand, CompanyRestoreDto>
{
    private readonly ICompanyArchive _archive;
    private readonly ICompanyRepository _companies;
    private readonly IDatabaseMaintenance _database;
    private readonly SecuritySession _session;

    /// <summary>Wires the handler over its ports.</summary>
    public RestoreCompanyCommandHandler(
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

    /// <inheritdoc />
    public async Task<CompanyRestoreDto> HandleAsync(
        RestoreCompanyCommand command,
        CancellationToken cancellationToken = default)
    {
        // Catches both a null and an empty array before the archive is read.
        if (command.Content is not { Length: > 0 })
        {
            throw new DomainException("Choisissez le fichier du dossier à restaurer.");
        }

        // The file is opened once to show the code it brings ; the import that follows
        // reads it again, without trusting this reading.
        CompanyBackupInfoDto backup = _archive.ReadInfo(command.Content);
        // The plan decides the target id and code, and whether an existing company of the same
        // code is replaced.
        CompanyBackupSupport.RestorePlan plan =
            await CompanyBackupSupport.PlanAsync(backup, _companies, cancellationToken);

        string? safetyCopy = null;
        if (plan.Replaced is not null)
        {
            // The company about to be overwritten is exported first; if the export or the write
            // fails, the import below never runs.
            byte[] current = await _archive.ExportAsync(
                plan.Replaced.Id, _session.Account?.UserName, cancellationToken);
            // The folder is created when missing; CreateDirectory does nothing when it already
            // exists.
            string folder = Path.Combine(_database.DefaultFolder, "Dossiers");
            Directory.CreateDirectory(folder);
            // The date in the file name keeps successive safety copies of the same company apart.
            safetyCopy = Path.Combine(folder, "avant-restauration " + CompanyBackupSupport.FileName(
                plan.Replaced.Code, plan.Replaced.Name, DateTime.Now));
            await File.WriteAllBytesAsync(safetyCopy, current, cancellationToken);
        }

        // The third target value tells the import whether it replaces an existing company.
        IReadOnlyList<string> warnings = await _archive.ImportAsync(
            command.Content,
            new CompanyArchiveTarget(plan.TargetId, plan.Code, plan.Replaced is not null),
            cancellationToken);

        // The safety copy path is null when no company was replaced.
        return new CompanyRestoreDto(
            plan.TargetId, backup.Name, plan.Code, plan.Replaced is not null, safetyCopy, warnings);
    }
}
