using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Queries;

// Lecture de toutes les sociétés du groupe.
public sealed record GetCompaniesQuery;

public sealed class GetCompaniesQueryHandler(ICompanyRepository repository)
    : IHandler<GetCompaniesQuery, IReadOnlyList<CompanyDto>>
{
    /// <summary>
    /// Lists every company in the group, ignoring the current company scope.
    /// </summary>
    public async Task<IReadOnlyList<CompanyDto>> HandleAsync(
        GetCompaniesQuery query,
        CancellationToken cancellationToken = default)
    {
        var companies = await repository.ListAsync(cancellationToken);
        var list = new List<CompanyDto>();
        list.AddRange(companies.Select(CompanyDto.FromEntity));

        // The read-only wrapper stops callers from casting back and changing the list.
        return list.AsReadOnly();
    }
}
