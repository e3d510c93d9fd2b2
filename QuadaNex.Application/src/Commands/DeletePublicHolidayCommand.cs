/*
 * Deletes a public holiday by id, reading it first so that an unknown id raises a DomainException
 * instead of reaching the repository's delete.
 */
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

// A public holiday removed from the work calendar.
public sealed record DeletePublicHolidayCommand(Guid Id);

public sealed class DeletePublicHolidayCommandHandler : IHandler<DeletePublicHolidayCommand, bool>
{
    private readonly IPublicHolidayRepository _holidays;

    public DeletePublicHolidayCommandHandler(IPublicHolidayRepository holidays) =>
        _holidays = holidays;

    public async Task<bool> HandleAsync(DeletePublicHolidayCommand command, CancellationToken cancellationToken = default)
    {
        if (await _holidays.GetByIdAsync(command.Id, cancellationToken) is null)
            throw new DomainException("The holiday does not exist.");

        await _holidays.DeleteAsync(command.Id, cancellationToken);
        // The result is true whenever the method returns; failures surface as exceptions, never as
        // false.
        return true;
    }
}
