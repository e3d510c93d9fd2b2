/*
 * Deletes an employee only after checking that they exist and have no payslips. Either failure
 * raises a DomainException and nothing is deleted; otherwise the handler returns true.
 */
namespace QuadaNex.Application.Commands;

/// <summary>Deletes an employee, when no payslip references them (terminate them instead).</summary>
public sealed record DeleteEmployeeCommand(Guid Id);

public sealed class DeleteEmployeeCommandHandler : IHandler<DeleteEmployeeCommand, bool>
{
    private readonly Ports.IEmployeeRepository _employees;

    public DeleteEmployeeCommandHandler(Ports.IEmployeeRepository employees)
    {
        _employees = employees;
    }

    public async Task<bool> HandleAsync(DeleteEmployeeCommand command, CancellationToken cancellationToken = default)
    {
        _ = await _employees.GetByIdAsync(command.Id, cancellationToken)
            ?? throw new Domain.Exceptions.DomainException("The employee does not exist.");

        // The payslip check comes before the delete, so an employee with any payroll history is
        // never removed here, and the message points to terminating the employment instead.
        if (await _employees.HasPayslipsAsync(command.Id, cancellationToken))
        {
            throw new Domain.Exceptions.DomainException(
                "The employee has payslips: terminate the employment instead of deleting it (payroll records must be kept).");
        }

        await _employees.DeleteAsync(command.Id, cancellationToken);
        return true;
    }
}
