/*
 * Deletes an income tax payment record after confirming that it exists; an unknown id raises a
 * DomainException, and a successful delete returns true.
 */
namespace QuadaNex.Application.Commands;

/// <summary>Deletes an IR payment.</summary>
public sealed record DeleteIncomeTaxPaymentCommand(Guid Id);

public sealed class DeleteIncomeTaxPaymentCommandHandler : IHandler<DeleteIncomeTaxPaymentCommand, bool>
{
    private readonly Ports.IIncomeTaxPaymentRepository _payments;

    public DeleteIncomeTaxPaymentCommandHandler(Ports.IIncomeTaxPaymentRepository payments)
    {
        _payments = payments;
    }

    public async Task<bool> HandleAsync(DeleteIncomeTaxPaymentCommand command, CancellationToken cancellationToken = default)
    {
        // The fetched payment is discarded; the lookup exists only so that a missing id fails
        // before DeleteAsync is called.
        _ = await _payments.GetByIdAsync(command.Id, cancellationToken)
            ?? throw new Domain.Exceptions.DomainException("The payment does not exist.");

        await _payments.DeleteAsync(command.Id, cancellationToken);
        return true;
    }
}
