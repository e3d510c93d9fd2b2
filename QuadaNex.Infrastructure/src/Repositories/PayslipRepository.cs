using System.Collections.ObjectModel;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Payroll;
using QuadaNex.Infrastructure.Mapping;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.Repositories;

public sealed class PayslipRepository : IPayslipRepository
{
    private readonly QuadaNexDbContext _context;
    private readonly ICompanyScopeProvider _companyScope;

    public PayslipRepository(QuadaNexDbContext context, ICompanyScopeProvider companyScope)
    {
        _context = context;
        _companyScope = companyScope;
    }
    
    /// <summary>
    /// This is the base for reads that return full payslips: the current company only, lines
    /// included and untracked, so returned snapshots are never saved by accident.
    /// </summary>
    private IQueryable<PayslipEntity> Scoped() =>
        _context.Payslips.AsNoTracking().Include(x => x.Lines).Where(x => x.CompanyId == _companyScope.CurrentCompanyId);

    public async Task<Payslip?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var entity = await Scoped().FirstOrDefaultAsync(x => x.Id == id, cancellationToken).ConfigureAwait(false);
        return entity is null ? null : EntityMappers.ToDomain(entity);
    }

    public async Task<IReadOnlyList<Payslip>> ListByPeriodAsync(Guid periodId, int? fortnight, CancellationToken cancellationToken = default)
    {
        IQueryable<PayslipEntity> query = Scoped().Where(x => x.PeriodId == periodId);
        if (fortnight.HasValue)
        {
            var f = fortnight.Value;
            query = query.Where(x => x.Fortnight == f);
        }

        // Results are ordered by payslip number.
        var entities = await query.OrderBy(x => x.Number).ToListAsync(cancellationToken).ConfigureAwait(false);
        var list = new List<Payslip>();
        list.AddRange(entities.Select(x => EntityMappers.ToDomain(x)));
        return new ReadOnlyCollection<Payslip>(list);
    }

    /// <summary>
    /// Applies a correction‑assistant tag filter. Payslips carry no JSON of their own, so the filter
    /// reaches them through the employee that owns each one: a payslip qualifies when its employee is
    /// tagged with the given tag (a quoted <c>"tag"</c> term inside the employee's <c>TagsJson</c> array).
    /// </summary>
    private IQueryable<PayslipEntity> WithTag(IQueryable<PayslipEntity> query, string? tag)
    {
        var term = tag?.Trim();
        // A null, empty or whitespace-only tag leaves the query unfiltered.
        if (string.IsNullOrEmpty(term))
        {
            return query;
        }

        // The surrounding quotes make the term match a whole JSON string element. The tag "ops"
        // then does not match an element "devops".
        var quoted = "\"" + term + "\"";
        return query.Where(x => _context.Employees
            .Any(e => e.Id == x.EmployeeId && e.TagsJson != null && e.TagsJson.Contains(quoted)));
    }

    public async Task<(IReadOnlyList<Payslip> Rows, int Total)> PageByPeriodAsync(Guid periodId, int? fortnight, PayslipStatus? status, string? text, int skip, int take, string? tag = null, CancellationToken cancellationToken = default)
    {
        IQueryable<PayslipEntity> query = _context.Payslips.AsNoTracking()
            .Where(x => x.CompanyId == _companyScope.CurrentCompanyId && x.PeriodId == periodId);
        query = WithTag(query, tag);

        if (fortnight.HasValue)
        {
            var f = fortnight.Value;
            query = query.Where(x => x.Fortnight == f);
        }

        if (status.HasValue)
        {
            var s = (int)status.Value;
            query = query.Where(x => x.Status == s);
        }

        // Case-insensitive search across the payslip number and the employee's number, first name,
        // last name and tags. Several whitespace-separated words are AND-ed, so each word narrows the result.
        var searchText = text ?? string.Empty;
        // Words are lower-cased here and each column is lower-cased in SQL, so matching does not
        // depend on case. Empty or null text yields no words and no filter.
        var words = searchText.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(w => w.ToLower());
        foreach (var word in words)
        {
            // Each word adds its own Where, so "ali 2024" keeps only payslips where both words
            // appear somewhere in the searched columns.
            query = query.Where(x =>
                x.Number.ToLower().Contains(word)
                || _context.Employees.Any(e =>
                    e.Id == x.EmployeeId &&
                    (e.Number.ToLower().Contains(word)
                     || e.FirstName.ToLower().Contains(word)
                     || e.LastName.ToLower().Contains(word)
                     || (e.TagsJson != null && e.TagsJson.ToLower().Contains(word)))));
        }

        // The total is counted before Skip/Take, so it reflects every matching payslip and not
        // just the page.
        var total = await query.CountAsync(cancellationToken).ConfigureAwait(false);

        // Ordered by employee number, then fortnight.
        // Page in two steps (bounded IDs, then the rows by that set).
        var ids = await query
            .OrderBy(x => _context.Employees.Where(e => e.Id == x.EmployeeId).Select(e => e.Number).FirstOrDefault())
            .ThenBy(x => x.Fortnight)
            .Skip(skip).Take(take)
            .Select(x => x.Id)
            .ToListAsync(cancellationToken).ConfigureAwait(false);
        // The second query returns rows in no guaranteed order and reloads them with their lines
        // through the company scope.
        var entities = await Scoped().Where(x => ids.Contains(x.Id)).ToListAsync(cancellationToken).ConfigureAwait(false);
        // This restores the page order from the id list. For example, ids [C, A, B] come back as
        // A, B, C and are put back as C, A, B. IndexOf is linear, which is acceptable only because
        // the list holds at most take ids.
        var ordered = entities.OrderBy(x => ids.IndexOf(x.Id));
        var list = new List<Payslip>();
        list.AddRange(ordered.Select(x => EntityMappers.ToDomain(x)));
        return (new ReadOnlyCollection<Payslip>(list), total);
    }

    public async Task<PayslipPeriodSummaryDto> SummarizeByPeriodAsync(Guid periodId, int? fortnight, string? tag = null, CancellationToken cancellationToken = default)
    {
        IQueryable<PayslipEntity> query = _context.Payslips.AsNoTracking()
            .Where(x => x.CompanyId == _companyScope.CurrentCompanyId && x.PeriodId == periodId);
        query = WithTag(query, tag);

        if (fortnight.HasValue)
        {
            var f = fortnight.Value;
            query = query.Where(x => x.Fortnight == f);
        }

        // A single grouped query — no change to the underlying rows.
        var rows = await query
            .GroupBy(x => x.Status)
            .Select(g => new
            {
                Status = g.Key,
                Count = g.Count(),
                WithResult = g.Count(x => x.HasResult),
                Gross = g.Sum(x => x.GrossSalary),
                Tax = g.Sum(x => x.IncomeTax),
                Net = g.Sum(x => x.NetSalary),
                Employer = g.Sum(x => x.EmployerContributions),
            })
            .ToListAsync(cancellationToken).ConfigureAwait(false);

        // Total counts every status group, so a status outside the four named ones adds to Total
        // without appearing in any of the four counts. With no payslips, rows is empty and every
        // figure is 0.
        return new PayslipPeriodSummaryDto(
            Total: rows.Sum(r => r.Count),
            Draft: rows.Where(r => r.Status == (int)PayslipStatus.Draft).Sum(r => r.Count),
            Calculated: rows.Where(r => r.Status == (int)PayslipStatus.Calculated).Sum(r => r.Count),
            Validated: rows.Where(r => r.Status == (int)PayslipStatus.Validated).Sum(r => r.Count),
            Paid: rows.Where(r => r.Status == (int)PayslipStatus.Paid).Sum(r => r.Count),
            WithResult: rows.Sum(r => r.WithResult),
            Gross: rows.Sum(r => r.Gross),
            IncomeTax: rows.Sum(r => r.Tax),
            Net: rows.Sum(r => r.Net),
            EmployerContributions: rows.Sum(r => r.Employer));
    }

    public Task<bool> ExistsAsync(Guid employeeId, Guid periodId, int fortnight, CancellationToken cancellationToken = default) =>
        _context.Payslips.AsNoTracking().AnyAsync(x => x.EmployeeId == employeeId && x.PeriodId == periodId && x.Fortnight == fortnight, cancellationToken);

    /// <summary>
    /// Persists the payslip header and its lines.
    /// On update, the incoming <c>Etag</c> is set as the original value of the tracked row so that
    /// the save is checked against it; the lines are replaced as a whole.
    /// </summary>
    public async Task SaveAsync(Payslip payslip, CancellationToken cancellationToken = default)
    {
        var entity = EntityMappers.ToEntity(payslip);
        var existing = await _context.Payslips.Include(x => x.Lines)
            .FirstOrDefaultAsync(x => x.Id == entity.Id, cancellationToken).ConfigureAwait(false);

        if (existing is null)
        {
            // A new row starts with no Etag; any value carried by the mapped payslip is dropped.
            entity.Etag = null;
            await _context.Payslips.AddAsync(entity, cancellationToken).ConfigureAwait(false);
        }
        else
        {
            var originalEtag = entity.Etag;
            // SetValues copies every scalar, including Etag, into the tracked row. The Etag is
            // captured first so it can then be used as the original value.
            _context.Entry(existing).CurrentValues.SetValues(entity);
            if (originalEtag is not null)
            {
                // Setting the original value makes SaveChangesAsync compare the stored Etag with
                // the caller's copy rather than with the value just read. A concurrent write in
                // between then fails the save instead of being silently overwritten. When the
                // caller sends no Etag, the value read above stays the original, so only writes
                // after that read are detected.
                _context.Entry(existing).Property(x => x.Etag).OriginalValue = originalEtag;
            }

            // Old lines are deleted and the incoming ones inserted as new rows. Lines are never
            // matched or updated in place, so line ids from the caller must not already exist.
            _context.PayslipLines.RemoveRange(existing.Lines);
            existing.Lines.Clear();
            foreach (var line in entity.Lines)
            {
                existing.Lines.Add(line);
                // The state is forced to Added so the lines are inserted rather than treated as
                // existing rows to update.
                _context.Entry(line).State = EntityState.Added;
            }
        }

        await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        // Release the tracked graph once committed: entities are immutable mapped snapshots, and
        // detaching them keeps the context (and the unit of work) bounded during long batches.
        var persisted = existing ?? entity;
        // Lines are detached before their header so no tracked child is left pointing at a
        // detached parent.
        foreach (var line in persisted.Lines)
        {
            _context.Entry(line).State = EntityState.Detached;
        }

        _context.Entry(persisted).State = EntityState.Detached;
    }

    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // The company filter limits deletion to the current company's payslips; an unknown id does
        // nothing. Lines are loaded so they are tracked along with the header being removed.
        var entity = await _context.Payslips.Include(x => x.Lines).FirstOrDefaultAsync(x => x.Id == id && x.CompanyId == _companyScope.CurrentCompanyId, cancellationToken).ConfigureAwait(false);
        if (entity is not null)
        {
            _context.Payslips.Remove(entity);
            await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    public Task<int> CountEditableAsync(Guid periodId, CancellationToken cancellationToken = default) =>
        _context.Payslips.AsNoTracking().CountAsync(x => x.PeriodId == periodId && (x.Status == (int)PayslipStatus.Draft || x.Status == (int)PayslipStatus.Calculated), cancellationToken);

    /// <summary>
    /// Cumulative situation of an employee as of a given pay cycle. Summed straight from the
    /// persisted payslip rows (so the figures are exactly what was paid), limited to payslips
    /// attached to a period in the same exercise whose position is strictly before
    /// <paramref name="sequence"/>/<paramref name="fortnight"/>, that have a result and whose
    /// status is Validated or Paid.
    /// <para>
    /// The professional-expense base is summed on <c>ExpenseBase</c> when it is set, and on the
    /// taxable gross otherwise.
    /// </para>
    /// </summary>
    public async Task<YearToDate> GetYearToDateAsync(
        Guid employeeId,
        Guid exerciceId,
        int sequence,
        int fortnight,
        CancellationToken cancellationToken = default)
    {
        var ytd = await YearToDatesAsync(employeeId, exerciceId, sequence, fortnight, cancellationToken).ConfigureAwait(false);
        // An employee with no qualifying payslip is missing from the dictionary, so the call falls
        // back to YearToDate.None instead of throwing.
        return ytd.GetValueOrDefault(employeeId, YearToDate.None);
    }

    /// <summary>
    /// The whole-population counterpart of <see cref="GetYearToDateAsync"/>: every eligible employee in
    /// one query, keyed by employee id. Employees with no matching payslip for the cycle are simply absent.
    /// </summary>
    public Task<IReadOnlyDictionary<Guid, YearToDate>> GetYearToDatesAsync(
        Guid exerciceId, int sequence, int fortnight, CancellationToken cancellationToken = default) =>
        YearToDatesAsync(null, exerciceId, sequence, fortnight, cancellationToken);

    private async Task<IReadOnlyDictionary<Guid, YearToDate>> YearToDatesAsync(
        Guid? employeeId, Guid exerciceId, int sequence, int fortnight, CancellationToken cancellationToken)
    {
        // Only payslips whose period belongs to the exercise take part, and the period's Sequence
        // fixes their position in the year.
        var query = _context.Payslips.AsNoTracking()
            .Join(_context.Periods.AsNoTracking(),
                  payslip => payslip.PeriodId,
                  period => period.Id,
                  (payslip, period) => new { payslip, period })
            .Where(x => x.payslip.CompanyId == _companyScope.CurrentCompanyId
                        && (employeeId == null || x.payslip.EmployeeId == employeeId)
                        && x.period.ExerciceId == exerciceId
                        && x.payslip.HasResult
                        && (x.payslip.Status == (int)PayslipStatus.Validated || x.payslip.Status == (int)PayslipStatus.Paid)
                        && (x.period.Sequence < sequence
                            || (x.period.Sequence == sequence && x.payslip.Fortnight < fortnight)));

        // Only the summed columns are fetched; grouping and summing happen in memory.
        var rows = await query
            .Select(x => new
            {
                x.payslip.EmployeeId,
                x.payslip.NetTaxable,
                x.payslip.IncomeTax,
                x.payslip.ProfessionalExpenses,
                x.payslip.TaxableGross,
                x.payslip.ExpenseBase,
                x.payslip.PaidDays,
            })
            .ToListAsync(cancellationToken).ConfigureAwait(false);

        return rows
            .GroupBy(r => r.EmployeeId)
            .ToDictionary(
                g => g.Key,
                g => new YearToDate(
                    g.Sum(r => r.NetTaxable),
                    g.Sum(r => r.IncomeTax),
                    g.Sum(r => r.ProfessionalExpenses),
                    g.Sum(r => r.TaxableGross),
                    g.Sum(r => r.PaidDays),
                    g.Count(),
                    g.Sum(r => r.ExpenseBase > 0m ? r.ExpenseBase : r.TaxableGross)));
    }

    /// <summary>
    /// Exercise-to-date figures straight from the persisted payslip rows (so the totals are exactly
    /// what was paid): same exercise, a position strictly before
    /// <paramref name="sequence"/>/<paramref name="fortnight"/>, a result (<c>HasResult</c>)
    /// and a Validated or Paid status.
    /// </summary>
    public async Task<PayslipTotalsDto> GetExerciceTotalsAsync(
        Guid employeeId,
        Guid exerciceId,
        int sequence,
        int fortnight,
        CancellationToken cancellationToken = default)
    {
        // This uses the same filter as YearToDatesAsync, so the two totals cover the same
        // payslips.
        var query = _context.Payslips.AsNoTracking()
            .Join(_context.Periods.AsNoTracking(),
                  payslip => payslip.PeriodId,
                  period => period.Id,
                  (payslip, period) => new { payslip, period })
            .Where(x => x.payslip.CompanyId == _companyScope.CurrentCompanyId
                        && x.payslip.EmployeeId == employeeId
                        && x.period.ExerciceId == exerciceId
                        && x.payslip.HasResult
                        && (x.payslip.Status == (int)PayslipStatus.Validated || x.payslip.Status == (int)PayslipStatus.Paid)
                        && (x.period.Sequence < sequence
                            || (x.period.Sequence == sequence && x.payslip.Fortnight < fortnight)));

        var totals = await query
            .Select(x => new
            {
                x.payslip.PaidDays,
                x.payslip.BaseSalary,
                x.payslip.GrossSalary,
                x.payslip.TaxableGross,
                x.payslip.CnssEmployee,
                x.payslip.AmoEmployee,
                x.payslip.FundsEmployee,
                x.payslip.ProfessionalExpenses,
                x.payslip.NetTaxable,
                x.payslip.IncomeTax,
                x.payslip.NetSalary,
                x.payslip.EmployerContributions
            })
            .ToListAsync(cancellationToken).ConfigureAwait(false);

        // With no qualifying payslip, the count and every sum are 0.
        return new PayslipTotalsDto(
            totals.Count,
            totals.Sum(t => t.PaidDays),
            totals.Sum(t => t.BaseSalary),
            totals.Sum(t => t.GrossSalary),
            totals.Sum(t => t.TaxableGross),
            totals.Sum(t => t.CnssEmployee),
            totals.Sum(t => t.AmoEmployee),
            totals.Sum(t => t.FundsEmployee),
            totals.Sum(t => t.ProfessionalExpenses),
            totals.Sum(t => t.NetTaxable),
            totals.Sum(t => t.IncomeTax),
            totals.Sum(t => t.NetSalary),
            totals.Sum(t => t.EmployerContributions));
    }

    /// <summary>
    /// Every pay period in which the employee has a payslip of the current company with a Validated or
    /// Paid status. Identifiers are distinct.
    /// </summary>
    public async Task<IReadOnlyList<Guid>> ListValidatedPeriodIdsAsync(Guid employeeId, CancellationToken cancellationToken = default)
    {
        // Distinct collapses several validated payslips (e.g. both fortnights) in one period into
        // a single id.
        return await _context.Payslips.AsNoTracking()
            .Where(p => p.EmployeeId == employeeId && p.CompanyId == _companyScope.CurrentCompanyId && (p.Status == (int)PayslipStatus.Validated || p.Status == (int)PayslipStatus.Paid))
            .Select(p => p.PeriodId)
            .Distinct()
            .ToListAsync(cancellationToken).ConfigureAwait(false);
    }
}
