/*
 * Packs one company's rows into a zip holding a JSON manifest entry and a JSON data entry, and
 * restores or erases them. The data covers the company with its address, every table keyed by
 * CompanyId, and the child tables reached through employees, payslips and loans. ImportAsync first
 * validates the manifest through ReadInfo and then reads the data. When the target is another
 * company it gives every row a new Guid and rewrites each Guid in typed and text properties
 * through Remap. It merges legal parameter sets into the shared table, then inserts parents before
 * children. The replace path and DeleteAsync share DeleteCompanyDataAsync, which removes children
 * before parents. Each write step clears the change tracker, so the next step starts from an empty
 * context.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.Maintenance;

/// <summary>
/// Archive d'un dossier (<see cref="ICompanyArchive"/>). L'export est une suite de
/// <c>ToListAsync</c>, la restauration des <c>AddRange</c>, et <see cref="DeleteAsync"/> efface
/// les lignes du dossier dans l'ordre de leurs clés étrangères.
/// </summary>
public sealed partial class CompanyArchive(QuadaNexDbContext context) : ICompanyArchive
{
    /// <summary>
    /// Writing and reading both use these options, so an archive written here reads back with the
    /// same settings.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = false };

    /// <summary>
    /// Takes the largest migration id, by ordinal order, among the types in the context assembly
    /// that carry MigrationAttribute, or an empty string if there are none. ReadInfo rejects an
    /// archive whose schema id sorts after this value.
    /// </summary>
    private static readonly string CurrentSchema = typeof(QuadaNexDbContext).Assembly.GetTypes()
        .Select(t => t.GetCustomAttribute<MigrationAttribute>()?.Id)
        .OfType<string>()
        .DefaultIfEmpty(string.Empty)
        .Max(StringComparer.Ordinal)!;

    private static readonly string AppVersion = typeof(CompanyArchive).Assembly
        .GetName().Version?.ToString(3) ?? "0.0.0";

    /// <summary>
    /// ReadEntry looks entries up by this exact name, so the export and the import must agree on
    /// it.
    /// </summary>
    private const string ManifestEntry = "manifest.json";
    private const string DataEntry = "data.json";
    /// <summary>
    /// Rows saved per SaveChanges call: 4500 payslip lines go in batches of 2000, 2000 and 500.
    /// </summary>
    private const int InsertBatch = 2000;
    /// <summary>
    /// The same message covers every structural failure: a missing entry, a bad zip, bad JSON, a
    /// wrong format or a company mismatch.
    /// </summary>
    private const string NotABackup = "Ce fichier n'est pas une sauvegarde de dossier Mitenia Nova.";

    // --- Export --------------------------------------------------------------------------

    public async Task<byte[]> ExportAsync(Guid companyId, string? createdBy, CancellationToken cancellationToken = default)
    {
        // The address is loaded with the company because it travels inside the company object and
        // not as a list of its own.
        var company = await context.Companies
            .AsNoTracking()
            .Include(x => x.Address)
            .FirstOrDefaultAsync(x => x.Id == companyId, cancellationToken)
            ?? throw new DomainException("Ce dossier est introuvable.");

        // Nothing runs here. These id queries stay unexecuted and are composed as subqueries into
        // the Contains filters below, for the child tables that have no CompanyId column.
        var employees = context.Employees.IgnoreQueryFilters().Where(x => x.CompanyId == companyId).Select(x => x.Id);
        var payslips = context.Payslips.IgnoreQueryFilters().Where(x => x.CompanyId == companyId).Select(x => x.Id);
        var loans = context.Loans.IgnoreQueryFilters().Where(x => x.CompanyId == companyId).Select(x => x.Id);

        // The lists load one after another on the same context. IgnoreQueryFilters lets rows
        // hidden by global filters be exported too. AsNoTracking means that later edits, such as
        // clearing Etags, change only the serialized copy.
        var data = new CompanyArchiveData
        {
            Company = company,
            ReferenceItems = await context.ReferenceItems.IgnoreQueryFilters()
                .AsNoTracking().Where(x => x.CompanyId == companyId).ToListAsync(cancellationToken),
            Profiles = await context.Profiles.IgnoreQueryFilters()
                .AsNoTracking().Where(x => x.CompanyId == companyId).ToListAsync(cancellationToken),
            Earnings = await context.Earnings.IgnoreQueryFilters()
                .AsNoTracking().Where(x => x.CompanyId == companyId).ToListAsync(cancellationToken),
            Funds = await context.Funds.IgnoreQueryFilters()
                .AsNoTracking().Where(x => x.CompanyId == companyId).ToListAsync(cancellationToken),
            PublicHolidays = await context.PublicHolidays.IgnoreQueryFilters()
                .AsNoTracking().Where(x => x.CompanyId == companyId).ToListAsync(cancellationToken),
            NumberingPolicies = await context.NumberingPolicies.IgnoreQueryFilters()
                .AsNoTracking().Where(x => x.CompanyId == companyId).ToListAsync(cancellationToken),
            AccountingSettings = await context.AccountingSettings.IgnoreQueryFilters()
                .AsNoTracking().Where(x => x.CompanyId == companyId).ToListAsync(cancellationToken),
            Exercices = await context.Exercices.IgnoreQueryFilters()
                .AsNoTracking().Where(x => x.CompanyId == companyId).ToListAsync(cancellationToken),
            Periods = await context.Periods.IgnoreQueryFilters()
                .AsNoTracking().Where(x => x.CompanyId == companyId).ToListAsync(cancellationToken),
            ExerciceBeneficiaries = await context.ExerciceBeneficiaries.IgnoreQueryFilters()
                .AsNoTracking().Where(x => x.CompanyId == companyId).ToListAsync(cancellationToken),
            IncomeTaxPayments = await context.IncomeTaxPayments.IgnoreQueryFilters()
                .AsNoTracking().Where(x => x.CompanyId == companyId).ToListAsync(cancellationToken),
            Employees = await context.Employees.IgnoreQueryFilters()
                .AsNoTracking().Where(x => x.CompanyId == companyId).ToListAsync(cancellationToken),
            Contracts = await context.Contracts.AsNoTracking().Where(x => employees.Contains(x.EmployeeId)).ToListAsync(cancellationToken),
            SalaryRevisions = await context.SalaryRevisions.AsNoTracking().Where(x => employees.Contains(x.EmployeeId)).ToListAsync(cancellationToken),
            FamilySituations = await context.FamilySituations.AsNoTracking().Where(x => employees.Contains(x.EmployeeId)).ToListAsync(cancellationToken),
            Absences = await context.Absences.IgnoreQueryFilters()
                .AsNoTracking().Where(x => x.CompanyId == companyId).ToListAsync(cancellationToken),
            Loans = await context.Loans.IgnoreQueryFilters()
                .AsNoTracking().Where(x => x.CompanyId == companyId).ToListAsync(cancellationToken),
            HomeLoans = await context.HomeLoans.IgnoreQueryFilters()
                .AsNoTracking().Where(x => x.CompanyId == companyId).ToListAsync(cancellationToken),
            Payslips = await context.Payslips.IgnoreQueryFilters()
                .AsNoTracking().Where(x => x.CompanyId == companyId).ToListAsync(cancellationToken),
            PayslipLines = await context.PayslipLines.AsNoTracking().Where(x => payslips.Contains(x.PayslipId)).ToListAsync(cancellationToken),
            LoanRepayments = await context.LoanRepayments.AsNoTracking().Where(x => loans.Contains(x.LoanId)).ToListAsync(cancellationToken)
        };

        // Les Etag sont remis à vide avant l'écriture de l'archive.
        foreach (var item in data.Employees) item.Etag = null;
        // The rows are untracked, so clearing Etags here never reaches the database.
        foreach (var item in data.Payslips) item.Etag = null;

        // Les paramètres légaux ne relèvent pas du dossier : on joint ceux que citent les bulletins.
        var legalIds = data.Payslips.Select(p => p.LegalParametersId).OfType<Guid>().Distinct().ToList();
        // OfType drops payslips with no set and Distinct drops repeats, so each referenced set is
        // exported once, whatever company it belongs to.
        data.LegalParameters = await context.LegalParameters.AsNoTracking()
            .Where(x => legalIds.Contains(x.Id)).ToListAsync(cancellationToken);

        // The counts and identity let ReadInfo show what the archive holds without parsing the
        // larger data entry. The creation time is local time.
        var manifest = new CompanyArchiveManifest
        {
            Company = new CompanyBackupInfoDto(
                company.Id, company.Name, company.Code, company.IceNumber, company.IfNumber,
                DateTime.Now, createdBy, AppVersion, CurrentSchema,
                data.Employees.Count, data.Exercices.Count, data.Payslips.Count)
        };

        // The buffer outlives the zip. leaveOpen keeps it readable after the zip is disposed.
        using var buffer = new MemoryStream();
        // The zip must be disposed before ToArray, because it writes its central directory on
        // dispose. Without that the bytes would not form a readable archive.
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, leaveOpen: true))
        {
            // Entries are found by name on reading, so their order here does not matter to
            // ReadEntry.
            await WriteEntryAsync(zip, ManifestEntry, manifest, cancellationToken);
            await WriteEntryAsync(zip, DataEntry, data, cancellationToken);
        }

        return buffer.ToArray();
    }

    /// <summary>
    /// An archive passes when its format name matches, its format version is at most 1 and its
    /// schema id does not sort after CurrentSchema. Archives from older or equal schemas are
    /// therefore accepted, and the manifest's company info is returned.
    /// </summary>
    public CompanyBackupInfoDto ReadInfo(byte[] content)
    {
        var manifest = ReadEntry<CompanyArchiveManifest>(content, ManifestEntry);
        if (manifest is null || manifest.Format != "QuadaNex.Dossier" || manifest.Company is null)
            throw new DomainException(NotABackup);

        if (manifest.FormatVersion > 1 || string.CompareOrdinal(manifest.Company.SchemaVersion, CurrentSchema) > 0)
            throw new DomainException(
                $"Ce dossier a été sauvegardé par une version plus récente de Mitenia Nova ({manifest.Company.AppVersion}) : "
                + "mettez Mitenia Nova à jour sur ce poste avant de le restaurer.");

        return manifest.Company;
    }

    public async Task<IReadOnlyList<string>> ImportAsync(
        byte[] content, CompanyArchiveTarget target, CancellationToken cancellationToken = default)
    {
        // The manifest is validated first, so a foreign or newer file fails before the larger data
        // entry is parsed.
        var info = ReadInfo(content);
        // The data must name the same company as the manifest. Otherwise the two entries are not
        // from one export.
        var data = ReadEntry<CompanyArchiveData>(content, DataEntry);
        if (data?.Company is null || data.Company.Id != info.CompanyId)
            throw new DomainException(NotABackup);

        // --- Paie horaire : reprise du profil de la sauvegarde -------------------------------
        //
        // Un contrat rattaché à un profil horaire de la même sauvegarde est marqué horaire.
        var hourlyProfiles = data.Profiles.Where(p => p.HourlyPay).Select(p => p.Id).ToHashSet();
        // Only contracts whose profile is hourly in this same archive are set to hourly. The
        // others keep their stored value and are never set to false.
        foreach (var contract in data.Contracts.Where(c => hourlyProfiles.Contains(c.ProfileId)))
            contract.HourlyPay = true;

        // Seeding source company to target company makes every CompanyId point at the target. On a
        // same-company restore this entry is an identity pair, which Remap skips.
        var ids = new Dictionary<Guid, Guid> { [info.CompanyId] = target.CompanyId };

        // --- Les ids : seulement quand on change de dossier --------------------------------
        //
        // Restaurer sur le même dossier garde les mêmes clés : rien à réécrire.
        if (target.CompanyId != info.CompanyId)
        {
            // Each row with a non-empty Guid Id gets a new Guid, and rows without a Guid Id are
            // skipped. The company Id is already mapped, so the ContainsKey check keeps it
            // pointing at the target company and not at a new Guid.
            foreach (var row in data.CompanyRows().Append(data.Company).Concat(data.Company.Address is null ? [] : [data.Company.Address]))
            {
                // Guid.Empty is never remapped, so empty references stay empty after Remap.
                if (RowId(row) is { } key && key != Guid.Empty && !ids.ContainsKey(key))
                    ids[key] = Guid.NewGuid();
            }
        }

        // --- Les paramètres légaux : le référentiel reste commun ----------------------------
        //
        // Un jeu déjà présent sous le même Guid est gardé tel quel ; un jeu de même code renvoie
        // sur l'existant ; un jeu dont la période chevauche un jeu existant renvoie sur celui-ci ; les
        // autres sont ajoutés.
        var existing = await context.LegalParameters.AsNoTracking().ToListAsync(cancellationToken);
        // Collects only the sets that will actually be inserted. Their labels are the method's
        // result.
        var addedSets = new List<LegalParametersEntity>();
        foreach (var set in data.LegalParameters)
        {
            // A set whose Guid is already present is neither inserted nor mapped, so payslips keep
            // pointing at that Guid.
            if (existing.Any(l => l.Id == set.Id)) continue;
            // Codes compare case-insensitively, so "abc" in the archive matches "ABC" in the
            // table.
            if (existing.FirstOrDefault(l => string.Equals(l.Code, set.Code, StringComparison.OrdinalIgnoreCase)) is { } same)
            {
                ids[set.Id] = same.Id;
                continue;
            }
            // A set whose period overlaps a known set is not inserted. Its Id is redirected to
            // that known set so that payslips point there.
            if (existing.FirstOrDefault(l => Overlaps(l, set)) is { } overlapping)
            {
                ids[set.Id] = overlapping.Id;
                continue;
            }

            // Adding the set to the existing list as well means later sets in the same archive are
            // checked against it. A second set with the same code or an overlapping period maps
            // onto this one instead of being inserted.
            existing.Add(set);
            addedSets.Add(set);
        }

        // --- Remappage : tout ce qui pointe sur un Guid remplacé ----------------------------
        //
        // Le dossier et son adresse sont réécrits aussi dans le cas "remplacer".
        foreach (var row in data.CompanyRows().Append(data.Company).Concat(data.Company.Address is null ? [] : [data.Company.Address]))
            Remap(row, ids);

        // The code is set after Remap, so the target's code is used as given and never rewritten.
        data.Company.Code = target.Code;

        // Only relational providers get a transaction. In memory, each SaveChanges stands on its
        // own.
        var transaction = context.Database.IsRelational()
            ? await context.Database.BeginTransactionAsync(cancellationToken)
            : null;
        // Any exception skips the commit, and disposing an uncommitted transaction rolls it back,
        // including the replace deletion.
        try
        {
            // Replacing empties the target company first and then overwrites its row. Without
            // replace, the company is added as a new row.
            if (target.Replace)
                await DeleteCompanyDataAsync(target.CompanyId, cancellationToken);

            // The company is written before any row that references it.
            await WriteCompanyAsync(data.Company, target.Replace, cancellationToken);

            // The order follows foreign keys: legal sets before the payslips that cite them,
            // employees before contracts, and loans and payslips before their lines and
            // repayments. Reordering could make an insert reference a row not yet saved.
            await InsertAsync(addedSets, cancellationToken);
            await InsertAsync(data.ReferenceItems, cancellationToken);
            await InsertAsync(data.Profiles, cancellationToken);
            await InsertAsync(data.Earnings, cancellationToken);
            await InsertAsync(data.Funds, cancellationToken);
            await InsertAsync(data.PublicHolidays, cancellationToken);
            await InsertAsync(data.NumberingPolicies, cancellationToken);
            await InsertAsync(data.AccountingSettings, cancellationToken);
            await InsertAsync(data.Exercices, cancellationToken);
            await InsertAsync(data.Periods, cancellationToken);
            await InsertAsync(data.ExerciceBeneficiaries, cancellationToken);
            await InsertAsync(data.IncomeTaxPayments, cancellationToken);
            await InsertAsync(data.Employees, cancellationToken);
            await InsertAsync(data.Contracts, cancellationToken);
            await InsertAsync(data.SalaryRevisions, cancellationToken);
            await InsertAsync(data.FamilySituations, cancellationToken);
            await InsertAsync(data.Absences, cancellationToken);
            await InsertAsync(data.Loans, cancellationToken);
            await InsertAsync(data.HomeLoans, cancellationToken);
            await InsertAsync(data.Payslips, cancellationToken);
            await InsertAsync(data.PayslipLines, cancellationToken);
            await InsertAsync(data.LoanRepayments, cancellationToken);

            if (transaction is not null)
                await transaction.CommitAsync(cancellationToken);
        }
        finally
        {
            if (transaction is not null)
                await transaction.DisposeAsync();
            // Clearing in finally keeps a failed import from leaving pending entities in the
            // shared context.
            context.ChangeTracker.Clear();
        }

        // The result is empty when every archived set already existed or was mapped onto an
        // existing one.
        return [.. addedSets.Select(s => s.Label)];
    }

    // --- Effacement ----------------------------------------------------------------------

    public async Task DeleteAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        // Same transaction pattern as the import: a failure before the commit rolls back every
        // delete.
        var transaction = context.Database.IsRelational()
            ? await context.Database.BeginTransactionAsync(cancellationToken)
            : null;
        try
        {
            await DeleteCompanyDataAsync(companyId, cancellationToken);
            // Access rows go only on a full delete. The replace path keeps them, because the
            // company row itself stays.
            await DeleteAsync(context.UserAccess.Where(x => x.CompanyId == companyId), cancellationToken);

            var company = await context.Companies.Include(x => x.Address)
                .FirstOrDefaultAsync(x => x.Id == companyId, cancellationToken);
            // A company that is already gone is not an error. Its dependent rows are still deleted
            // above.
            if (company is not null)
            {
                // The address is removed alongside the company, so it is not left without an
                // owner.
                if (company.Address is not null) context.Remove(company.Address);
                context.Remove(company);
                await context.SaveChangesAsync(cancellationToken);
            }

            if (transaction is not null)
                await transaction.CommitAsync(cancellationToken);
        }
        finally
        {
            if (transaction is not null)
                await transaction.DisposeAsync();
            context.ChangeTracker.Clear();
        }
    }

    /// <summary>
    /// Tout ce qui appartient au dossier, dépendants d'abord.
    /// </summary>
    private async Task DeleteCompanyDataAsync(Guid companyId, CancellationToken cancellationToken)
    {
        // These queries run again inside each delete. That is why lines and repayments go before
        // payslips and loans: once the parents are deleted, the id subqueries find nothing.
        var employees = context.Employees.IgnoreQueryFilters().Where(x => x.CompanyId == companyId);
        var payslips = context.Payslips.IgnoreQueryFilters().Where(x => x.CompanyId == companyId);
        var loans = context.Loans.IgnoreQueryFilters().Where(x => x.CompanyId == companyId);

        var payslipIds = payslips.Select(x => x.Id);
        var loanIds = loans.Select(x => x.Id);
        var employeeIds = employees.Select(x => x.Id);

        // A repayment goes if its loan belongs to the company, or if it points to one of the
        // company's payslips.
        await DeleteAsync(context.LoanRepayments.Where(x => loanIds.Contains(x.LoanId) || (x.PayslipId != null && payslipIds.Contains(x.PayslipId.Value))), cancellationToken);
        await DeleteAsync(context.PayslipLines.Where(x => payslipIds.Contains(x.PayslipId)), cancellationToken);
        await DeleteAsync(payslips, cancellationToken);
        await DeleteAsync(loans, cancellationToken);

        await DeleteAsync(context.HomeLoans.IgnoreQueryFilters().Where(x => x.CompanyId == companyId), cancellationToken);
        await DeleteAsync(context.Absences.IgnoreQueryFilters().Where(x => x.CompanyId == companyId), cancellationToken);
        await DeleteAsync(context.IncomeTaxPayments.IgnoreQueryFilters().Where(x => x.CompanyId == companyId), cancellationToken);
        await DeleteAsync(context.ExerciceBeneficiaries.IgnoreQueryFilters().Where(x => x.CompanyId == companyId), cancellationToken);
        await DeleteAsync(context.Periods.IgnoreQueryFilters().Where(x => x.CompanyId == companyId), cancellationToken);
        await DeleteAsync(context.Exercices.IgnoreQueryFilters().Where(x => x.CompanyId == companyId), cancellationToken);

        // Contracts, revisions and family situations have no CompanyId, so they are found through
        // employee ids. They must go before the employees themselves.
        await DeleteAsync(context.Contracts.Where(x => employeeIds.Contains(x.EmployeeId)), cancellationToken);
        await DeleteAsync(context.SalaryRevisions.Where(x => employeeIds.Contains(x.EmployeeId)), cancellationToken);
        await DeleteAsync(context.FamilySituations.Where(x => employeeIds.Contains(x.EmployeeId)), cancellationToken);

        await DeleteAsync(employees, cancellationToken);
        await DeleteAsync(context.Profiles.IgnoreQueryFilters().Where(x => x.CompanyId == companyId), cancellationToken);
        await DeleteAsync(context.Earnings.IgnoreQueryFilters().Where(x => x.CompanyId == companyId), cancellationToken);
        await DeleteAsync(context.Funds.IgnoreQueryFilters().Where(x => x.CompanyId == companyId), cancellationToken);
        await DeleteAsync(context.PublicHolidays.IgnoreQueryFilters().Where(x => x.CompanyId == companyId), cancellationToken);
        await DeleteAsync(context.NumberingPolicies.IgnoreQueryFilters().Where(x => x.CompanyId == companyId), cancellationToken);
        await DeleteAsync(context.AccountingSettings.IgnoreQueryFilters().Where(x => x.CompanyId == companyId), cancellationToken);
        await DeleteAsync(context.ReferenceItems.IgnoreQueryFilters().Where(x => x.CompanyId == companyId), cancellationToken);
    }

    /// <summary>
    /// Every call ends with a cleared tracker. ExecuteDeleteAsync bypasses tracking, so entities
    /// still held for deleted rows would otherwise be stale.
    /// </summary>
    private async Task DeleteAsync<T>(IQueryable<T> rows, CancellationToken cancellationToken) where T : class
    {
        // En relationnel, ExecuteDeleteAsync efface sans précharger les lignes.
        // En mémoire, le fournisseur ne connaît pas la suppression en bloc : on charge les
        // lignes, on les retire puis on enregistre.
        if (context.Database.IsRelational())
        {
            await rows.ExecuteDeleteAsync(cancellationToken);
        }
        else
        {
            var entities = await rows.ToListAsync(cancellationToken);
            context.RemoveRange(entities);
            await context.SaveChangesAsync(cancellationToken);
        }

        context.ChangeTracker.Clear();
    }

    // --- Restauration --------------------------------------------------------------------

    private async Task WriteCompanyAsync(CompanyEntity incoming, bool replace, CancellationToken cancellationToken)
    {
        // On the replace path the target is found by incoming.Id. After Remap, that Id equals the
        // target company id through the seeded map entry.
        if (!replace)
        {
            context.Companies.Add(incoming);
        }
        else
        {
            // La ligne cible existe : on réécrit ses valeurs, et l'adresse à part.
            var target = await context.Companies.Include(x => x.Address)
                .FirstAsync(x => x.Id == incoming.Id, cancellationToken);
            // The address is held apart and the copy uses the company's own values. The address
            // then falls into one of three cases: absent in the archive, absent in the target, or
            // present in both.
            var incomingAddress = incoming.Address;
            incoming.Address = null;
            context.Entry(target).CurrentValues.SetValues(incoming);

            if (incomingAddress is null)
            {
                if (target.Address is not null)
                    context.Remove(target.Address);
            }
            else if (target.Address is null)
            {
                target.Address = incomingAddress;
                // The archive address is new to this context, so it is marked Added to insert it
                // with the target company.
                context.Entry(incomingAddress).State = EntityState.Added;
            }
            else
            {
                // Taking the target's Id first means the value copy leaves the tracked key
                // unchanged.
                incomingAddress.Id = target.Address.Id;
                context.Entry(target.Address).CurrentValues.SetValues(incomingAddress);
            }
        }

        await context.SaveChangesAsync(cancellationToken);
        context.ChangeTracker.Clear();
    }

    /// <summary>
    /// An empty list yields no batches and no SaveChanges. Clearing after each batch keeps the
    /// tracker at no more than one batch of entities.
    /// </summary>
    private async Task InsertAsync<T>(List<T> rows, CancellationToken cancellationToken) where T : class
    {
        foreach (var batch in rows.Chunk(InsertBatch))
        {
            context.Set<T>().AddRange(batch);
            await context.SaveChangesAsync(cancellationToken);
            context.ChangeTracker.Clear();
        }
    }

    /// <summary>
    /// The bounds are inclusive and a null end means open-ended. A set ending on the day another
    /// starts overlaps it, and a set with no end overlaps every set that starts after it.
    /// </summary>
    private static bool Overlaps(LegalParametersEntity a, LegalParametersEntity b)
        => a.ValidFrom <= (b.ValidTo ?? DateTime.MaxValue)
           && b.ValidFrom <= (a.ValidTo ?? DateTime.MaxValue);

    // --- Guids : propriétés typées et texte --------------------------------------------

    private static Guid? RowId(object row)
        => row.GetType().GetProperty("Id")?.GetValue(row) as Guid?;

    /// <summary>
    /// Propriétés publiques lisibles et inscriptibles de chaque type, séparées en Guid/Guid? et
    /// texte, déduites par réflexion au lieu d'être énumérées en dur.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, (PropertyInfo[] Guids, PropertyInfo[] Strings)> RowProperties = new();

    /// <summary>
    /// Réécrit les Guid d'une ligne selon <paramref name="ids"/> : les propriétés Guid et Guid?
    /// d'abord, puis les Guid cités dans le texte, en gardant leur casse.
    /// </summary>
    private static void Remap(object row, IReadOnlyDictionary<Guid, Guid> ids)
    {
        // Each type's property split is computed once and cached. Only properties that can be both
        // read and written are kept, so SetValue will succeed.
        var (guids, strings) = RowProperties.GetOrAdd(row.GetType(), static type =>
        {
            var all = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                          .Where(p => p is { CanRead: true, CanWrite: true })
                          .ToArray();
            return (
                all.Where(p => p.PropertyType == typeof(Guid) || p.PropertyType == typeof(Guid?)).ToArray(),
                all.Where(p => p.PropertyType == typeof(string)).ToArray());
        });

        foreach (var property in guids)
        {
            // A null Guid? fails the pattern and is skipped. The fresh != key test skips identity
            // entries such as the company on a same-company restore.
            if (property.GetValue(row) is Guid key && ids.TryGetValue(key, out var fresh) && fresh != key)
                property.SetValue(row, fresh);
        }

        foreach (var property in strings)
        {
            // 36 is the length of a hyphenated Guid, so shorter text cannot hold one.
            if (property.GetValue(row) is not string text || text.Length < 36) continue;
            var replaced = GuidPattern().Replace(text, match =>
            {
                // A match that does not parse, or that has no mapping, is left as it was.
                if (!Guid.TryParse(match.Value, out var key) || !ids.TryGetValue(key, out var fresh)) return match.Value;
                var formatted = fresh.ToString("D");
                // Case is kept: any uppercase letter in the match turns the new Guid to uppercase.
                return match.Value.Any(char.IsUpper) ? formatted.ToUpperInvariant() : formatted;
            });
            // Assigning only on change avoids writing back text that holds no mapped Guid.
            if (replaced != text) property.SetValue(row, replaced);
        }
    }

    /// <summary>
    /// Only the hyphenated form matches. Guids written without hyphens in text are not rewritten.
    /// </summary>
    [GeneratedRegex("[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}")]
    private static partial Regex GuidPattern();

    // --- Zip -----------------------------------------------------------------------------

    private static async Task WriteEntryAsync<T>(ZipArchive zip, string name, T value, CancellationToken cancellationToken)
    {
        // The entry stream is disposed before the next entry is created, since an archive in
        // Create mode can have only one entry open at a time.
        await using var stream = zip.CreateEntry(name, CompressionLevel.Optimal).Open();
        await JsonSerializer.SerializeAsync(stream, value, Json, cancellationToken);
    }

    /// <summary>
    /// A missing entry throws the not-a-backup error directly. A bad zip, bad JSON or an
    /// unsupported type is turned into the same error, and other exceptions propagate. A JSON
    /// literal null returns null, which callers reject.
    /// </summary>
    private static T? ReadEntry<T>(byte[] content, string name) where T : class
    {
        try
        {
            using var zip = new ZipArchive(new MemoryStream(content, writable: false), ZipArchiveMode.Read);
            var entry = zip.GetEntry(name) ?? throw new DomainException(NotABackup);
            using var stream = entry.Open();
            return JsonSerializer.Deserialize<T>(stream, Json);
        }
        catch (Exception exception) when (exception is InvalidDataException or JsonException or NotSupportedException)
        {
            throw new DomainException(NotABackup);
        }
    }
}
