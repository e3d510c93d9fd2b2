/*
 * Deletes a pay profile after checking, in order, that it exists, that it is not the default and
 * that no employee contract uses it. Each failed check raises a DomainException whose message is
 * meant for the user.
 */
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

// A pay profile removed from the list. The default profile cannot be deleted,
// nor a profile that an employee contract uses.
public sealed record DeleteProfileCommand(Guid Id);

public sealed class DeleteProfileCommandHandler : IHandler<DeleteProfileCommand, bool>
{
    private readonly IProfileRepository _repository;

    public DeleteProfileCommandHandler(IProfileRepository repository) =>
        _repository = repository;

    public async Task<bool> HandleAsync(DeleteProfileCommand command, CancellationToken cancellationToken = default)
    {
        var profile = await _repository.GetByIdAsync(command.Id, cancellationToken)
            ?? throw new DomainException("The profile does not exist.");
        if (profile.IsDefault)
            throw new DomainException(
                "The default profile cannot be deleted: make another profile the default first.");
        // Checked after the default flag, so a default profile that is also in use gets the
        // default-profile message.
        if (await _repository.IsUsedAsync(command.Id, cancellationToken))
            throw new DomainException(
                "The profile is used by an employee contract.");
        await _repository.DeleteAsync(command.Id, cancellationToken);

        return true;
    }
}
