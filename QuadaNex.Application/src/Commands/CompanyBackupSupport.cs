using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Commands;

/// <summary>Shared by the company save/restore handlers.</summary>
internal static class CompanyBackupSupport
{
    /// <summary>The file extension - a QuadaNex archive.</summary>
    public const string Extension = ".nova";

    /// <summary>
    /// The company a backup restores into. The company under the backup's identifier is replaced
    /// when it has the same identity; otherwise another company of the same fiscal identity is.
    /// When the identifier is held by a different company, the backup gets a new one. A code
    /// already used by another company gives way to the replaced company's code or a fresh one.
    /// </summary>
    public static async Task<RestorePlan> PlanAsync(CompanyBackupInfoDto backup,
        ICompanyRepository companies, CancellationToken cancellationToken)
    {
        var all = await companies.ListAsync(cancellationToken);

        var same = all.FirstOrDefault(c => c.Id == backup.CompanyId);
        // The company under the same identifier may match by name, but any other candidate must
        // share an ICE or IF number, so two companies of equal name stay distinct.
        var replaced = same is not null && IsSameCompany(same, backup, byName: true)
            ? same
            : all.FirstOrDefault(c => c.Id != backup.CompanyId && IsSameCompany(c, backup, byName: false));

        // A backup whose identifier is held by an unrelated company gets a fresh identifier
        // instead of overwriting it; with no holder, the backup keeps its own.
        var targetId = replaced?.Id ?? (same is not null ? Guid.NewGuid() : backup.CompanyId);

        // The replaced company's own code never counts as a clash, since that company is
        // overwritten.
        var codeInUse = all.Any(c => c.Id != replaced?.Id
                                     && string.Equals(c.Code, backup.Code, StringComparison.OrdinalIgnoreCase));
        var code = codeInUse
            ? replaced?.Code ?? await companies.NextCodeAsync(CreateCompanyCommandHandler.CodePrefix, cancellationToken)
            : backup.Code;

        return new RestorePlan(targetId, code, replaced);
    }

    /// <summary>A file name for a backup of the given company.</summary>
    public static string FileName(string code, string name, DateTime at) =>
        $"{code} {name} {at:yyyyMMdd-HHmm}{Extension}"
        .Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)
        .Aggregate("", (acc, c) => acc + c).Trim();

    private static bool IsSameCompany(Company company, CompanyBackupInfoDto backup, bool byName)
    {
        var ice = Key(company.IceNumber);
        // ICE decides first when both sides have one; only when either lacks it does the IF number
        // get compared, and the name only after both.
        if (ice is not null && Key(backup.IceNumber) is { } backupIce) return ice == backupIce;

        var fiscal = Key(company.IfNumber);
        if (fiscal is not null && Key(backup.IfNumber) is { } backupFiscal) return fiscal == backupFiscal;

        return byName && Key(company.Name) is { } name && name == Key(backup.Name);
    }

    /// <summary>Identifiers compare without their white space and case.</summary>
    private static string? Key(string? value) =>
        string.IsNullOrWhiteSpace(value)
            ? null
            : new string(value.Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();

    /// <summary>Where a backup lands once it is restored.</summary>
    public sealed record RestorePlan(Guid TargetId, string Code, Company? Replaced);
}
