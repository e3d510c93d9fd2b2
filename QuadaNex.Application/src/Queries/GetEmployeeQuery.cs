using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Queries;

/// <summary>
/// One employee by id.
/// </summary>
public sealed record GetEmployeeQuery(Guid Id) : IQuery<EmployeeDto>;

/// <summary>
/// The employee's detail, or <c>null</c> when no employee has that id.
/// </summary>
public sealed class GetEmployeeQueryHandler(IEmployeeRepository repository)
    : IHandler<GetEmployeeQuery, EmployeeDto?>
{
    public async Task<EmployeeDto?> HandleAsync(
        GetEmployeeQuery query, CancellationToken cancellationToken = default)
    {
        // No company-scope check is made here, unlike the exercice query; the repository lookup
        // alone decides what is found.
        var employee = await repository.GetByIdAsync(query.Id, cancellationToken);
        // Absence is reported as null rather than thrown, leaving the not-found response to the
        // caller.
        return employee is null ? null : EmployeeDto.FromEntity(employee);
    }
}
