/*
 * Reads and writes companies together with their address, with no company scoping. Reads are
 * untracked and mapped to domain Company objects. SaveAsync loads the tracked graph and either
 * adds the mapped entity or copies its values onto the existing row, with SyncAddress reconciling
 * the address. NextCodeAsync derives the next numbered code for a prefix from the codes already
 * stored.
 */
using Microsoft.EntityFrameworkCore;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Infrastructure.Mapping;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.Repositories
{
    public sealed class CompanyRepository : ICompanyRepository
    {
        private readonly QuadaNexDbContext _context;

        public CompanyRepository(QuadaNexDbContext context)
        {
            _context = context;
        }

        public async Task<Company?> GetByIdAsync(
            Guid id,
            CancellationToken cancellationToken = default)
        {
            var entity = await _context.Companies
                .AsNoTracking()
                .Include(x => x.Address)
                .FirstOrDefaultAsync(
                    x => x.Id == id,
                    cancellationToken
                );

            return entity is null ? null : entity.ToDomain();
        }

        public async Task<IReadOnlyList<Company>> ListAsync(
            CancellationToken cancellationToken = default)
        {
            var entities = await _context.Companies
                .AsNoTracking()
                .Include(x => x.Address)
                .ToListAsync(cancellationToken);

            var result = new List<Company>(entities.Count);
            result.AddRange(entities.Select(x => x.ToDomain()));

            return result;
        }

        public async Task<string> NextCodeAsync(string prefix, CancellationToken cancellationToken = default)
        {
            var start = prefix + "-";
            var codes = await _context.Companies
                .AsNoTracking()
                .Where(x => x.Code.StartsWith(start))
                .Select(x => x.Code)
                .ToListAsync(cancellationToken);

            // The text after the prefix and dash is parsed for each code; unparsable suffixes
            // count as 0, and no matches give 0. For prefix CMP with codes CMP-000007 and CMP-0012
            // the maximum is 12, so the result is CMP-000013; D6 pads to six digits but does not
            // cap larger numbers.
            var max = codes
                .Select(c => int.TryParse(c[start.Length..], out var n) ? n : 0)
                .DefaultIfEmpty(0)
                .Max();

            return $"{start}{max + 1:D6}";
        }

        public async Task SaveAsync(
            Company company,
            CancellationToken cancellationToken = default)
        {
            var entity = company.ToEntity();

            var existing = await _context.Companies
                .Include(x => x.Address)
                .FirstOrDefaultAsync(
                    x => x.Id == entity.Id,
                    cancellationToken
                );

            if (existing is null)
            {
                await _context.Companies.AddAsync(entity, cancellationToken);
            }
            else
            {
                // SetValues copies only scalar properties, so the address navigation is reconciled
                // separately.
                _context.Entry(existing).CurrentValues.SetValues(entity);
                SyncAddress(existing, entity.Address);
            }

            await _context.SaveChangesAsync(cancellationToken);
        }

        private void SyncAddress(CompanyEntity existing, AddressEntity? incoming)
        {
            // A missing incoming address deletes the stored one.
            if (incoming is null)
            {
                if (existing.Address is not null)
                    _context.Remove(existing.Address);
                return;
            }

            if (existing.Address is null)
            {
                existing.Address = incoming;
                _context.Entry(incoming).State = EntityState.Added;
                return;
            }

            // The incoming address takes the stored key so SetValues does not try to change the
            // primary key of a tracked entity, which EF Core rejects.
            incoming.Id = existing.Address.Id;
            _context.Entry(existing.Address).CurrentValues.SetValues(incoming);
        }
    }
}
