/*
 * Stores and reads loans and their repayments through the EF Core context, mapping between
 * persistence entities and domain loans. Loan reads and deletes are filtered to the scope
 * provider's current company id, while repayment queries filter by loan or payslip id. Reads use
 * no-tracking queries, and each write method saves on its own. Repayment rows carry a payslip id,
 * so one payslip's rows can be left out of totals or removed together.
 */
using System.Collections.ObjectModel;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.ValueObjects;
using QuadaNex.Infrastructure.Mapping;
using QuadaNex.Infrastructure.Models;

using Microsoft.EntityFrameworkCore;

namespace QuadaNex.Infrastructure.Repositories;

/// <summary>Loan repository backed by EF Core, including repayment totals per loan.</summary>
public sealed class LoanRepository : ILoanRepository
{
    private QuadaNexDbContext context;
    private ICompanyScopeProvider companyScope;

    /// <summary>Initializes a new instance of the <see cref="LoanRepository" /> class.</summary>
    public LoanRepository(QuadaNexDbContext context, ICompanyScopeProvider companyScope)
    {
        this.context = context;
        this.companyScope = companyScope;
    }

    /// <inheritdoc />
    public async Task<Loan?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default) =>
        await context.Loans.AsNoTracking().FirstOrDefaultAsync(
            x => x.Id == id && x.CompanyId == companyScope.CurrentCompanyId, cancellationToken).ConfigureAwait(false) is { } e ? e.ToDomain() : null;

    /// <inheritdoc />
    public async Task<IReadOnlyList<Loan>> ListAsync(Guid? employeeId, CancellationToken cancellationToken = default)
    {
        var query = context.Loans.AsNoTracking().Where(x => x.CompanyId == companyScope.CurrentCompanyId);
        // A null employeeId leaves the filter at company level, returning every loan of the
        // current company, earliest Date first.
        if (employeeId is not null) query = query.Where(x => x.EmployeeId == employeeId.Value);
        var items = await query.OrderBy(x => x.Date).ToListAsync(cancellationToken).ConfigureAwait(false);
        var list = new List<Loan>();
        list.AddRange(items.Select(x => x.ToDomain()));
        return new ReadOnlyCollection<Loan>(list);
    }

    /// <inheritdoc />
    public async Task SaveAsync(Loan loan, CancellationToken cancellationToken = default)
    {
        var entity = loan.ToEntity();
        // The existence check is untracked, so no second instance with the same key is attached
        // before Update or Add.
        var exists = await context.Loans.AsNoTracking().AnyAsync(x => x.Id == entity.Id, cancellationToken).ConfigureAwait(false);
        if (exists) context.Loans.Update(entity); else await context.Loans.AddAsync(entity, cancellationToken).ConfigureAwait(false);
        await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // Detaching after the save lets a later SaveAsync for the same loan on this context attach
        // a fresh entity without a key clash.
        context.Entry(entity).State = EntityState.Detached;
    }

    /// <inheritdoc />
    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // An id that is missing or belongs to another company returns quietly; this query tracks
        // the row because Remove needs it.
        if (await context.Loans.FirstOrDefaultAsync(x => x.Id == id && x.CompanyId == companyScope.CurrentCompanyId, cancellationToken).ConfigureAwait(false) is not { } e) return;
        context.Loans.Remove(e);
        await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyDictionary<Guid, decimal>> RepaidAsync(
        IEnumerable<Guid> loanIds, Guid? exceptPayslipId, CancellationToken cancellationToken = default)
    {
        // Duplicate ids are dropped so the Contains list sent to the database stays short.
        var ids = loanIds.Distinct().ToList();
        // A non-null exceptPayslipId leaves that payslip's repayments out of the totals.
        var projected = await context.LoanRepayments.AsNoTracking()
            .Where(r => ids.Contains(r.LoanId) && (exceptPayslipId == null || r.PayslipId != exceptPayslipId))
            .Select(r => new { r.LoanId, r.Amount })
            .ToListAsync(cancellationToken).ConfigureAwait(false);
        // Rows (A, 50), (A, 25) and (B, 10) give A → 75 and B → 10; loans with no rows are absent
        // rather than zero.
        return projected.GroupBy(r => r.LoanId).ToDictionary(g => g.Key, g => g.Sum(r => r.Amount));
    }

    /// <inheritdoc />
    public async Task AddRepaymentsAsync(IEnumerable<LoanRepayment> repayments, CancellationToken cancellationToken = default)
    {
        context.LoanRepayments.AddRange(repayments.Select(r => new LoanRepaymentEntity
        {
            Id = r.Id, LoanId = r.LoanId, PayslipId = r.PayslipId, Date = r.Date, Amount = r.Amount,
        }));
        await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task RemoveRepaymentsAsync(Guid payslipId, CancellationToken cancellationToken = default)
    {
        var rows = await context.LoanRepayments.Where(r => r.PayslipId == payslipId).ToListAsync(cancellationToken).ConfigureAwait(false);
        // With nothing to remove, the save is skipped.
        if (rows.Count == 0) return;
        context.LoanRepayments.RemoveRange(rows);
        await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }
}
