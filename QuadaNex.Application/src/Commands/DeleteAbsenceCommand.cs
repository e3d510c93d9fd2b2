namespace QuadaNex.Application.Commands;

/// <summary>Deletes an absence period. When it was a stoppage of work, the employee's status follows the remaining stoppages, as when it closed.</summary>
public sealed record DeleteAbsenceCommand(Guid Id);

public sealed class DeleteAbsenceCommandHandler : IHandler<DeleteAbsenceCommand, bool>
{
    private readonly Ports.IAbsenceRepository _absences;
    private readonly Ports.IEmployeeRepository _employees;

    public DeleteAbsenceCommandHandler(Ports.IAbsenceRepository absences, Ports.IEmployeeRepository employees)
    {
        _absences = absences;
        _employees = employees;
    }

    public async Task<bool> HandleAsync(DeleteAbsenceCommand command, CancellationToken cancellationToken = default)
    {
        // The absence is read before deletion because its EmployeeId is still needed after the row
        // is gone.
        var absence = await _absences.GetByIdAsync(command.Id, cancellationToken)
            ?? throw new Domain.Exceptions.DomainException("The absence does not exist.");

        // Delete first, so that FollowAsync recomputes the employee's status from the remaining
        // stoppages without this one.
        await _absences.DeleteAsync(command.Id, cancellationToken);
        await WorkStoppageSupport.FollowAsync(absence.EmployeeId, _absences, _employees, cancellationToken);

        return true;
    }
}
