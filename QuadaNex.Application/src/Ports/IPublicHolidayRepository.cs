/*
 * Keeps public holidays: fetch one by id, list those in a date range whose bounds are both
 * nullable, save one and delete by id.
 */
using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Ports;

public interface IPublicHolidayRepository
{
    Task<PublicHoliday?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>Les jours fériés d'une fourchette de dates.</summary>
    Task<IReadOnlyList<PublicHoliday>> ListAsync(DateTime? from, DateTime? to, CancellationToken cancellationToken = default);

    Task SaveAsync(PublicHoliday holiday, CancellationToken cancellationToken = default);
    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);
}
