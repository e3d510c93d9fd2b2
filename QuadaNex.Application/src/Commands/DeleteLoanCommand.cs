/*
 * Deletes a loan only when it exists and no repayment on it has been recorded; otherwise a
 * DomainException is raised, and success returns true.
 */
namespace QuadaNex.Application.Commands;

/// <summary>Deletes a loan that has not been deducted at all (no repayment has been charged on any payslip).</summary>
public sealed record DeleteLoanCommand(Guid Id);

public sealed class DeleteLoanCommandHandler : IHandler<DeleteLoanCommand, bool>
{
    private readonly Ports.ILoanRepository _loans;

    public DeleteLoanCommandHandler(Ports.ILoanRepository loans)
    {
        _loans = loans;
    }

    public async Task<bool> HandleAsync(DeleteLoanCommand command, CancellationToken cancellationToken = default)
    {
        _ = await _loans.GetByIdAsync(command.Id, cancellationToken)
            ?? throw new Domain.Exceptions.DomainException("The loan does not exist.");

        var repaid = await _loans.RepaidAsync([command.Id], null, cancellationToken);
        // RepaidAsync is asked for this id alone. GetValueOrDefault gives 0 when the id has no
        // entry, so a loan with no repayment passes, while any positive total, even one charged
        // instalment, blocks the delete.
        if (repaid.GetValueOrDefault(command.Id) > 0)
        {
            throw new Domain.Exceptions.DomainException(
                "Une échéance a déjà été prélevée sur un bulletin : le prêt ne peut plus être supprimé.");
        }

        await _loans.DeleteAsync(command.Id, cancellationToken);
        return true;
    }
}
