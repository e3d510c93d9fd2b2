/*
 * Creates or updates an employee's absence and checks it against the employee's hire date and
 * other absences. An existing absence must belong to the given employee, while a new one is
 * created under the current company. The absence is saved only after both checks pass. Work
 * stoppage following runs after the save, so it sees the new dates.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Records or updates an employee's absence. Once saved, the work stoppage of the
/// employee is aligned on the situation that follows.
/// </summary>
public sealed record SaveAbsenceCommand(
    Guid? Id,
    Guid EmployeeId,
    AbsenceType Type,
    DateTime StartDate,
    DateTime EndDate,
    HalfDay HalfDay,
    string? Note);

/// <summary>Handles <see cref="SaveAbsenceCommand"/>.</summary>
public sealed class SaveAbsenceCommandHandler : IHandler<SaveAbsenceCommand, AbsenceDto>
{
    private readonly IAbsenceRepository _absences;
    private readonly IEmployeeRepository _employees;
    private readonly ICompanyScopeProvider _companyScope;

    /// <summary>Wires the handler over its ports.</summary>
    public SaveAbsenceCommandHandler(
        IAbsenceRepository absences,
        IEmployeeRepository employees,
        ICompanyScopeProvider companyScope)
    {
        _absences = absences;
        _employees = employees;
        _companyScope = companyScope;
    }

    /// <inheritdoc />
    public async Task<AbsenceDto> HandleAsync(
        SaveAbsenceCommand command,
        CancellationToken cancellationToken = default)
    {
        // The employee is loaded first, so either path fails at once when the employee id is
        // unknown.
        Employee employee = await _employees.GetByIdAsync(command.EmployeeId, cancellationToken)
            ?? throw new DomainException("The employee does not exist.");
        Absence absence;
        if (command.Id is { } id)
        {
            absence = await _absences.GetByIdAsync(id, cancellationToken)
                ?? throw new DomainException("The absence does not exist.");
            // An absence of another employee gets the same message as a missing one.
            if (absence.EmployeeId != employee.Id)
            {
                throw new DomainException("The absence does not exist.");
            }
            // The loaded entity is changed before the checks below; if one of them throws, this
            // handler never saves the change.
            absence.Update(
                command.Type, command.StartDate, command.EndDate, command.HalfDay, command.Note);
        }
        else
        {
            absence = new Absence(
                _companyScope.CurrentCompanyId, employee.Id, command.Type,
                command.StartDate, command.EndDate, command.HalfDay, command.Note);
        }
        // This check runs on the dates stored by Update or the constructor, so it covers both
        // paths. For example, with hire date 1 March, a start on 28 February is rejected.
        if (absence.StartDate < employee.HireDate)
        {
            throw new DomainException("The absence cannot start before the hire date.");
        }
        IReadOnlyList<Absence> covering = await _absences.ListAsync(
            employee.Id, absence.StartDate, absence.EndDate, cancellationToken);
        // The absence's own id is excluded, so an update does not clash with its earlier stored
        // dates. Each returned absence is tested again with Overlaps.
        if (covering.Any(o => o.Id != absence.Id && o.Overlaps(absence.StartDate, absence.EndDate)))
        {
            throw new DomainException("This absence overlaps another absence of the employee.");
        }
        await _absences.SaveAsync(absence, cancellationToken);
        // This runs after SaveAsync so that the situation is recomputed from the absence as just
        // stored.
        await WorkStoppageSupport.FollowAsync(employee.Id, _absences, _employees, cancellationToken);
        return AbsenceDto.FromEntity(absence, employee.FullName);
    }
}
