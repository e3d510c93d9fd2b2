/*
 * Lists absences for an optional employee and date range, then resolves employee names with a
 * single batch lookup of the distinct ids found. It returns DTOs newest first. An absence whose
 * employee is not returned by the lookup gets an empty name rather than failing.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;

namespace QuadaNex.Application.Queries;

/// <summary>Liste des absences d'une période, avec le nom des salariés.</summary>
public sealed class GetAbsencesQueryHandler : IHandler<GetAbsencesQuery, IReadOnlyList<AbsenceDto>>
{
    private readonly IAbsenceRepository absences;
    private readonly IEmployeeRepository employees;
    public GetAbsencesQueryHandler(IAbsenceRepository absences, IEmployeeRepository employees) { this.absences = absences; this.employees = employees; }

    public async Task<IReadOnlyList<AbsenceDto>> HandleAsync(GetAbsencesQuery query, CancellationToken cancellationToken = default)
    {
        var list = await absences.ListAsync(query.EmployeeId, query.From, query.To, cancellationToken);
        var employeeList = await employees.ListByIdsAsync(list.Select(a => a.EmployeeId), cancellationToken);
        // ToDictionary throws on a repeated key, so this expects the repository to return at most
        // one employee per id.
        var names = employeeList.ToDictionary(e => e.Id, e => e.FullName);
        var result = new List<AbsenceDto>();
        // Sorting by StartDate descending puts the most recent absence first.
        result.AddRange(list.OrderByDescending(a => a.StartDate).Select(a => AbsenceDto.FromEntity(a, names.GetValueOrDefault(a.EmployeeId, string.Empty))));
        return result;
    }
}
