using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

/// <summary>Command to record an employee's termination.</summary>
public sealed record TerminateEmployeeCommand(Guid Id, DateTime Date, string? Reason);

/// <summary>Records an employee's termination.</summary>
/// <remarks>
/// The termination itself is handled by the entity; this handler persists the result
/// and returns the employee as reloaded from the repository.
/// </remarks>
public sealed class TerminateEmployeeCommandHandler : IHandler<TerminateEmployeeCommand, EmployeeDto>
{
    private readonly IEmployeeRepository _employees;

    /// <summary>Initializes a new instance of the <see cref="TerminateEmployeeCommandHandler"/> class.</summary>
    /// <param name="employees">Employee repository.</param>
    public TerminateEmployeeCommandHandler(IEmployeeRepository employees) => _employees = employees;

    /// <inheritdoc />
    public async Task<EmployeeDto> HandleAsync(
        TerminateEmployeeCommand command,
        CancellationToken cancellationToken = default)
    {
        // A missing employee surfaces as a DomainException rather than a null reference further
        // down, so callers see a business error.
        var employee  = await _employees.GetByIdAsync(command.Id, cancellationToken);
        var registeredEmployee = employee ?? throw new DomainException("The employee does not exist.");

        registeredEmployee.Terminate(command.Date, command.Reason);
        await _employees.SaveAsync(registeredEmployee, cancellationToken);

        // The reloaded employee is returned so the result reflects what the repository stored; if
        // the reload yields null, the in-memory entity is used instead.
        var registered = await _employees.GetByIdAsync(registeredEmployee.Id, cancellationToken);
        return EmployeeDto.FromEntity(registered ?? registeredEmployee);
    }
}
