/*
 * Removes an earning code outright when no payslip uses it, and otherwise deactivates and saves
 * it; the result is true for a real deletion and false for a deactivation.
 */
namespace QuadaNex.Application.Commands;

/// <summary>Deletes a code, or ceases it when payslips use it (history keeps it).</summary>
public sealed record DeleteEarningCommand(Guid Id);

public sealed class DeleteEarningCommandHandler : IHandler<DeleteEarningCommand, bool>
{
    private readonly Ports.IEarningRepository _repository;

    public DeleteEarningCommandHandler(Ports.IEarningRepository repository)
    {
        _repository = repository;
    }

    public async Task<bool> HandleAsync(DeleteEarningCommand command, CancellationToken cancellationToken = default)
    {
        var earning = await _repository.GetByIdAsync(command.Id, cancellationToken)
            ?? throw new Domain.Exceptions.DomainException("The earning does not exist.");

        if (await _repository.IsUsedAsync(command.Id, cancellationToken))
        {
            // Passes every current value back unchanged, so only the active flag moves to false
            // and payslips that use the code keep the same definition.
            earning.Update(
                earning.Code, earning.Label, earning.Kind,
                earning.PercentOfBase, earning.DefaultAmount,
                earning.Prorata, earning.IncomeTax, earning.IncomeTaxExemptCap,
                earning.Cnss, earning.CnssExemptCap, earning.InSeniorityBase,
                earning.AccountingAccount, earning.EdiCode,
                isActive: false);
            await _repository.SaveAsync(earning, cancellationToken);
            return false;
        }

        // Reached only when no use was found.
        await _repository.DeleteAsync(command.Id, cancellationToken);
        return true;
    }
}
