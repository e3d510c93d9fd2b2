/*
 * Writes and searches audit entries, each bound to the company from ICompanyScopeProvider.
 * AddAsync stamps the company, cuts text fields to fixed lengths and saves at once. ListAsync
 * filters by that company, a day range and optional text, and returns the newest entries first as
 * DTOs.
 */
using Microsoft.EntityFrameworkCore;
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.Repositories
{
    public sealed class AuditRepository : IAuditRepository
    {
        private readonly QuadaNexDbContext _context;
        private readonly ICompanyScopeProvider _companyScope;

        public AuditRepository(QuadaNexDbContext context, ICompanyScopeProvider companyScope)
        {
            _context = context;
            _companyScope = companyScope;
        }

        public async Task AddAsync(AuditEntryDto entry, CancellationToken cancellationToken = default)
        {
            // The company id comes from the scope, not the DTO; UserName and Operation are cut to
            // 100 characters, Action to 50 and Reference to 200.
            _context.AuditEntries.Add(new AuditEntryEntity
            {
                Id = entry.Id,
                CompanyId = _companyScope.CurrentCompanyId,
                OccurredAt = entry.OccurredAt,
                UserName = Truncate(entry.UserName, 100),
                Operation = Truncate(entry.Operation, 100),
                Action = Truncate(entry.Action, 50),
                EntityId = entry.EntityId,
                Reference = Truncate(entry.Reference, 200)
            });

            await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<IReadOnlyList<AuditEntryDto>> ListAsync(
            DateOnly from,
            DateOnly to,
            string? text,
            int take,
            CancellationToken cancellationToken = default)
        {
            // Both dates are inclusive days, turned into the half-open range start <= OccurredAt <
            // end. With from and to on the same day D, the range runs from midnight of D up to,
            // but not including, midnight of D+1.
            var start = from.ToDateTime(TimeOnly.MinValue);
            var end = to.AddDays(1).ToDateTime(TimeOnly.MinValue);

            var query = _context.AuditEntries
                .AsNoTracking()
                .Where(entry => entry.CompanyId == _companyScope.CurrentCompanyId
                             && entry.OccurredAt >= start
                             && entry.OccurredAt < end);

            // Surrounding whitespace is trimmed, and null, empty or all-blank text adds no filter;
            // otherwise a match in the user name, the operation or a non-null reference is enough.
            var search = text?.Trim();
            if (!string.IsNullOrEmpty(search))
            {
                query = query.Where(entry =>
                    entry.UserName.Contains(search)
                    || entry.Operation.Contains(search)
                    || (entry.Reference != null && entry.Reference.Contains(search)));
            }

            return await query.OrderByDescending(entry => entry.OccurredAt)
                .Take(take)
                .Select(entry => new AuditEntryDto(
                    entry.Id,
                    entry.OccurredAt,
                    entry.UserName,
                    entry.Operation,
                    entry.Action,
                    entry.EntityId,
                    entry.Reference))
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Null and strings within the limit come back unchanged; a 120-character value with length
        /// 100 yields its first 100 characters.
        /// </summary>
        private static string? Truncate(string? value, int length)
        {
            if (value is null || value.Length == 0 || value.Length <= length)
                return value;
            return value[..length];
        }
    }
}
