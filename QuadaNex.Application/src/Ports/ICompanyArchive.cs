/*
 * Exports a company, chosen by id, to a byte array and reads backup info from such bytes
 * synchronously. It also imports bytes into a CompanyArchiveTarget and deletes a company by id.
 */
using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Ports;

/// <summary>Sauvegarde et restauration d'une entreprise.</summary>
public interface ICompanyArchive
{
    Task<byte[]> ExportAsync(Guid companyId, string createdBy, CancellationToken cancellationToken = default);

    CompanyBackupInfoDto ReadInfo(byte[] content);

    Task<IReadOnlyList<string>> ImportAsync(byte[] content, CompanyArchiveTarget target, CancellationToken cancellationToken = default);

    Task DeleteAsync(Guid companyId, CancellationToken cancellationToken = default);
}
