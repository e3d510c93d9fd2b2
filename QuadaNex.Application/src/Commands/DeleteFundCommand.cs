/*
 * Removes a fund outright when no payslip uses it, and otherwise marks it inactive and saves it;
 * true means deleted, false means only deactivated.
 */
namespace QuadaNex.Application.Commands;

/// <summary>Deletes a fund, or ceases it when payslips use it (history keeps it).</summary>
public sealed record DeleteFundCommand(Guid Id);

public sealed class DeleteFundCommandHandler : IHandler<DeleteFundCommand, bool>
{
    private readonly Ports.IFundRepository _repository;

    public DeleteFundCommandHandler(Ports.IFundRepository repository)
    {
        _repository = repository;
    }

    public async Task<bool> HandleAsync(DeleteFundCommand command, CancellationToken cancellationToken = default)
    {
        var fund = await _repository.GetByIdAsync(command.Id, cancellationToken)
            ?? throw new Domain.Exceptions.DomainException("The fund does not exist.");

        if (await _repository.IsUsedAsync(command.Id, cancellationToken))
        {
            // Every rate, amount, cap, flag and account is passed back as it stands, so only the
            // active flag changes and payslips that already use the fund keep the same figures.
            fund.Update(
                fund.Code, fund.Label,
                fund.EmployeeRate, fund.EmployeeAmount, fund.EmployerRate,
                fund.EmployerAmount, fund.DeductibleFromTax, fund.DeductibleCapPercent,
                fund.DeductedFromNet, fund.IsRetirement,
                fund.EmployeeAccount, fund.EmployerAccount, fund.ExpenseAccount,
                isActive: false);
            await _repository.SaveAsync(fund, cancellationToken);
            return false;
        }

        // Reached only when no use was found.
        await _repository.DeleteAsync(command.Id, cancellationToken);
        return true;
    }
}
