/*
 * Loads and stores the accounting settings of the company chosen by ICompanyScopeProvider, mapping
 * between the domain AccountingSettings and its persistence entity. Reads never track entities,
 * and writes detach after saving, so the shared context keeps no settings instance between calls.
 */
using Microsoft.EntityFrameworkCore;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Infrastructure.Mapping;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.Repositories
{
    public sealed class AccountingSettingsRepository : IAccountingSettingsRepository
    {
        private readonly QuadaNexDbContext _context;
        private readonly ICompanyScopeProvider _companyScope;

        public AccountingSettingsRepository(
            QuadaNexDbContext context,
            ICompanyScopeProvider companyScope)
        {
            _context = context;
            _companyScope = companyScope;
        }

        public async Task<AccountingSettings?> GetAsync(
            CancellationToken cancellationToken = default)
        {
            // Filtered by the scoped company id; when no row matches, the method returns null
            // rather than default settings.
            var entity = await _context.AccountingSettings
                .AsNoTracking()
                .FirstOrDefaultAsync(
                    x => x.CompanyId == _companyScope.CurrentCompanyId,
                    cancellationToken
                )
                .ConfigureAwait(false);

            return entity is null ? null : entity.ToDomain();
        }

        public async Task SaveAsync(
            AccountingSettings settings,
            CancellationToken cancellationToken = default)
        {
            var entity = settings.ToEntity();

            // The check runs untracked so it puts no second instance with the same key into the
            // context before Update or AddAsync attaches the mapped one.
            var exists = await _context.AccountingSettings
                .AsNoTracking()
                .AnyAsync(x => x.Id == entity.Id, cancellationToken)
                .ConfigureAwait(false);

            if (exists)
                _context.AccountingSettings.Update(entity);
            else
                await _context.AccountingSettings.AddAsync(entity, cancellationToken).ConfigureAwait(false);

            await _context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            // Detaching lets a later SaveAsync with the same Id attach a fresh instance without an
            // identity conflict.
            _context.Entry(entity).State = EntityState.Detached;
        }
    }
}
