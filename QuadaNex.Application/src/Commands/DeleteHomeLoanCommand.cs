/*
 * Deletes a home loan after confirming that it exists, with no check on its use; returns true on
 * success.
 */
namespace QuadaNex.Application.Commands;

/// <summary>Deletes a home loan.</summary>
public sealed record DeleteHomeLoanCommand(Guid Id);

public sealed class DeleteHomeLoanCommandHandler : IHandler<DeleteHomeLoanCommand, bool>
{
    private readonly Ports.IHomeLoanRepository _homeLoans;

    public DeleteHomeLoanCommandHandler(Ports.IHomeLoanRepository homeLoans)
    {
        _homeLoans = homeLoans;
    }

    public async Task<bool> HandleAsync(DeleteHomeLoanCommand command, CancellationToken cancellationToken = default)
    {
        // The lookup result is discarded; it serves only to raise a DomainException for an unknown
        // id before DeleteAsync runs.
        _ = await _homeLoans.GetByIdAsync(command.Id, cancellationToken)
            ?? throw new Domain.Exceptions.DomainException("The home loan does not exist.");

        await _homeLoans.DeleteAsync(command.Id, cancellationToken);
        return true;
    }
}
