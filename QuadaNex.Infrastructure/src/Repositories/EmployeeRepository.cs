using System.Linq;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Infrastructure.Mapping;
using QuadaNex.Infrastructure.Persistence;

namespace QuadaNex.Infrastructure.Repositories;

/// <summary>
/// EF Core implementation of <see cref="IEmployeeRepository"/>.
/// Reads use domain objects built via <see cref="EntityMappers.ToDomain"/>;
/// writes map the aggregate back onto a tracked entity row.
/// </summary>
public sealed class EmployeeRepository : IEmployeeRepository
{
    private readonly QuadaNexDbContext _context;
    private readonly ICompanyScopeProvider _companyScope;

    public EmployeeRepository(QuadaNexDbContext context, ICompanyScopeProvider companyScope)
    {
        _context = context;
        _companyScope = companyScope;
    }

    /// <summary>Tenant-scoped query including child slices.</summary>
    private IQueryable<Models.EmployeeEntity> Scoped() =>
        _context.Employees
            .Include(x => x.Contracts)
            .Include(x => x.Salaries)
            .Include(x => x.Families)
            .Where(x => x.CompanyId == _companyScope.CurrentCompanyId);

    public async Task<Employee?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        Models.EmployeeEntity? entity = await Scoped()
            .FirstOrDefaultAsync(x => x.Id == id, cancellationToken)
            .ConfigureAwait(false);

        return entity is null ? null : EntityMappers.ToDomain(entity);
    }

    public async Task<IReadOnlyList<Employee>> ListAsync(
        bool activeOnly,
        string? text,
        CancellationToken cancellationToken = default)
    {
        IQueryable<Models.EmployeeEntity> query = Scoped();

        if (activeOnly)
        {
            // Active = no termination date (status dimension is TerminationDate != null).
            query = query.Where(x => x.TerminationDate == null);
        }

        // An empty or whitespace-only text adds no filter, so every row in scope is returned.
        string? search = text?.Trim();
        if (search is { Length: > 0 })
        {
            query = query.Where(x =>
                x.Number.Contains(search) ||
                x.FirstName.Contains(search) ||
                x.LastName.Contains(search) ||
                (x.NationalId != null && x.NationalId.Contains(search)) ||
                (x.CnssNumber != null && x.CnssNumber.Contains(search)) ||
                (x.TagsJson != null && x.TagsJson.Contains(search)));
        }

        List<Models.EmployeeEntity> entities = await query
            .OrderBy(x => x.Number)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        var result = new List<Employee>(entities.Count);
        result.AddRange(entities.Select(x => EntityMappers.ToDomain(x)));
        return result;
    }

    public async Task<IReadOnlyList<string>> ListTagsAsync(
        CancellationToken cancellationToken = default)
    {
        // Gather every distinct tag across the tenant's employees. Tags are stored
        // as a JSON array in a single column, so the union is done client-side.
        List<string?> rows = await _context.Employees
            .AsNoTracking()
            .Where(x => x.CompanyId == _companyScope.CurrentCompanyId
                        && x.TagsJson != null)
            .Select(x => x.TagsJson)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // A row holding JSON null deserializes to null and counts as no tags; a value that is not
        // a JSON string array makes the deserializer throw.
        var tags = rows
            .SelectMany(json => JsonSerializer.Deserialize<List<string>>(json!) ?? new List<string>())
            .Distinct(StringComparer.CurrentCultureIgnoreCase)
            .OrderBy(t => t, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

        return new List<string>(tags);
    }

    public async Task<(IReadOnlyList<Employee> Rows, int Total)> PageAsync(
        bool activeOnly,
        string? text,
        int skip,
        int take,
        string? tag = null,
        CancellationToken cancellationToken = default)
    {
        IQueryable<Models.EmployeeEntity> query =
            _context.Employees.AsNoTracking()
                .Where(x => x.CompanyId == _companyScope.CurrentCompanyId);

        if (activeOnly)
        {
            query = query.Where(x => x.TerminationDate == null);
        }

        // Narrow to profiles carrying the chosen tag. Tags live as a JSON string
        // array, so we match the quoted token as a substring — quotes guard against
        // partial-tag false positives (e.g. "VIP" matching "VIPPLUS").
        string? tagFilter = tag?.Trim();
        if (tagFilter is { Length: > 0 })
        {
            // Example: tag VIP becomes "VIP", which matches ["VIP","A"] but not ["VIPPLUS"]. The
            // quoted token is matched as typed, so its case must agree with the stored JSON.
            string quoted = "\"" + tagFilter + "\"";
            query = query.Where(x =>
                x.TagsJson != null && x.TagsJson.Contains(quoted));
        }

        // Search across number, identity, national/CNSS, and tags — each
        // word must match at least one field (OR within a word, AND across words).
        string[] words = (text ?? string.Empty)
            .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(w => w.ToLower())
            .ToArray();
        // Each word adds one more Where, so "ali 123" keeps only rows where "ali" hits some field
        // and "123" hits some field, not always the same one. Text with no words adds no filter.
        foreach (string word in words)
        {
            // Both sides are lowered, so the match does not depend on the column collation.
            // Because the tag JSON is searched too, a word can also match quote or bracket
            // characters inside it.
            query = query.Where(x =>
                x.Number.ToLower().Contains(word) ||
                x.FirstName.ToLower().Contains(word) ||
                x.LastName.ToLower().Contains(word) ||
                (x.NationalId != null && x.NationalId.ToLower().Contains(word)) ||
                (x.CnssNumber != null && x.CnssNumber.ToLower().Contains(word)) ||
                (x.TagsJson != null && x.TagsJson.ToLower().Contains(word)));
        }

        // Total counts all rows that match the filters before paging, so it stays the same across
        // pages; skip and take only apply to the ids query.
        int total = await query.CountAsync(cancellationToken).ConfigureAwait(false);

        // Re-read the page with child slices included, re-ordered
        // by the database ordering above.
        List<Guid> ids = await query
            .OrderBy(x => x.Number).Skip(skip).Take(take)
            .Select(x => x.Id)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        List<Models.EmployeeEntity> page = await Scoped()
            .Where(x => ids.Contains(x.Id))
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        var result = new List<Employee>(page.Count);
        // The page is reloaded with an unordered IN filter, so rows are put back in the order of
        // ids, which holds the Number ordering and the skip/take window; without this the page
        // order would follow whatever the database returns.
        result.AddRange(page.OrderBy(x => ids.IndexOf(x.Id)).Select(x => EntityMappers.ToDomain(x)));
        return (result, total);
    }

    public async Task<IReadOnlyList<Employee>> ListByIdsAsync(
        IEnumerable<Guid> ids,
        CancellationToken cancellationToken = default)
    {
        // Duplicate ids are dropped first. An id from another company, or one that is not found,
        // is skipped without error, so the result can be shorter than the input.
        var idList = ids.Distinct().ToList();
        List<Models.EmployeeEntity> entities = await Scoped()
            .Where(x => idList.Contains(x.Id))
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        var result = new List<Employee>(entities.Count);
        result.AddRange(entities.Select(x => EntityMappers.ToDomain(x)));
        return result;
    }

    public Task<bool> NumberExistsAsync(
        string number,
        Guid? exceptId,
        CancellationToken cancellationToken = default)
    {
        return _context.Employees
            .AsNoTracking()
            .AnyAsync(
                x => x.CompanyId == _companyScope.CurrentCompanyId
                     && x.Number == number
                     && (exceptId == null || x.Id != exceptId),
                cancellationToken);
    }

    public async Task SaveAsync(Employee employee, CancellationToken cancellationToken = default)
    {
        var entity = EntityMappers.ToEntity(employee);

        // This lookup adds no company condition of its own; the context's company query filter
        // limits it to the current company, so an Id that already exists there is updated rather
        // than added again.
        Models.EmployeeEntity? existing = await _context.Employees
            .Include(x => x.Contracts)
            .Include(x => x.Salaries)
            .Include(x => x.Families)
            .FirstOrDefaultAsync(x => x.Id == entity.Id, cancellationToken)
            .ConfigureAwait(false);

        if (existing is null)
        {
            // New aggregate: leave Etag null so the database generates it.
            entity.Etag = null;
            await _context.Employees.AddAsync(entity, cancellationToken).ConfigureAwait(false);
        }
        else
        {
            // Capture the concurrency token carried by the incoming aggregate before the
            // scalar values are overwritten. EF compares the value bound in the
            // UPDATE's WHERE clause against this OriginalValue to detect conflicts.
            byte[]? originalEtag = entity.Etag;

            // SetValues copies scalar properties only; the child collections are merged by the
            // Sync calls below.
            _context.Entry(existing).CurrentValues.SetValues(entity);

            // When the incoming aggregate carries no token, the loaded value stays as the
            // original, so the update is checked against the row as it was just read.
            if (originalEtag is not null)
            {
                _context.Entry(existing).Property(x => x.Etag).OriginalValue = originalEtag;
            }

            // Children are matched by Id between the loaded rows and the mapped aggregate, so a
            // child that keeps its Id is treated as the same row.
            ChildSync.Sync(_context, existing.Contracts, entity.Contracts, static c => c.Id);
            ChildSync.Sync(_context, existing.Salaries, entity.Salaries, static s => s.Id);
            ChildSync.Sync(_context, existing.Families, entity.Families, static f => f.Id);
        }

        await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        Models.EmployeeEntity? existing = await _context.Employees
            .FirstOrDefaultAsync(
                x => x.Id == id && x.CompanyId == _companyScope.CurrentCompanyId,
                cancellationToken)
            .ConfigureAwait(false);

        // Deleting an id that is missing or belongs to another company does nothing.
        if (existing is null)
        {
            return;
        }

        // The aggregate domain does not model a soft-delete
        // flag, so we set it on the tracked entity directly.
        existing.IsDeleted = true;

        await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    public Task<bool> HasPayslipsAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Referential guard: an employee who has been paid cannot
        // be deleted. Checked on the Payslip side and matched by EmployeeId so
        // the guard does not depend on Employee<->Payslip navigation mapping.
        return _context.Payslips.AnyAsync(p => p.EmployeeId == id, cancellationToken);
    }
}
