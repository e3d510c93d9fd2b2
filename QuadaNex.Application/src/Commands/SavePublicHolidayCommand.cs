/*
 * Saves a holiday or work interruption. An existing one is loaded by identifier and updated, and a
 * new one is created under the current company. Either is then saved and returned as a DTO.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Creates a holiday or work interruption, or updates it when informed.
/// </summary>
public sealed record SavePublicHolidayCommand(Guid? Id, string Label, DateTime StartDate, DateTime EndDate);

/// <summary>
/// Handles the saving of a holiday or interruption.
/// </summary>
public sealed class SavePublicHolidayCommandHandler(
    IPublicHolidayRepository holidays,
    ICompanyScopeProvider companyScope)
    : IHandler<SavePublicHolidayCommand, PublicHolidayDto>
{
    /// <inheritdoc />
    public async Task<PublicHolidayDto> HandleAsync(
        SavePublicHolidayCommand c, CancellationToken cancellationToken = default)
    {
        PublicHoliday holiday;
        if (c.Id is Guid id)
        {
            // An unknown identifier throws a domain exception before anything is saved.
            holiday = await holidays.GetByIdAsync(id, cancellationToken)
                ?? throw new Domain.Exceptions.DomainException("The holiday does not exist.");
            holiday.Update(c.Label, c.StartDate, c.EndDate);
        }
        else
        {
            // A new holiday takes its company from the current scope, not from the command.
            holiday = new PublicHoliday(companyScope.CurrentCompanyId, c.Label, c.StartDate, c.EndDate);
        }

        await holidays.SaveAsync(holiday, cancellationToken);
        return PublicHolidayDto.FromEntity(holiday);
    }
}
