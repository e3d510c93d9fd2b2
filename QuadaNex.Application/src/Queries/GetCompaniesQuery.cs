using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Application.Security;

namespace QuadaNex.Application.Queries;

// Lecture de toutes les sociétés du groupe.
public sealed record GetCompaniesQuery;

public sealed class GetCompaniesQueryHandler(ICompanyRepository repository, SecuritySession session)
    : IHandler<GetCompaniesQuery, IReadOnlyList<CompanyDto>>
{
    /// <summary>
    /// Lists every company in the group, ignoring the current company scope; an account that is
    /// not an administrator sees only the companies it has rights on.
    /// </summary>
    public async Task<IReadOnlyList<CompanyDto>> HandleAsync(
        GetCompaniesQuery query,
        CancellationToken cancellationToken = default)
    {
        var companies = await repository.ListAsync(cancellationToken);
        if (session.Account is { IsAdmin: false } account)
            companies = companies.Where(c => account.Companies.Any(a => a.CompanyId == c.Id && a.Modules.Any(m => m.Rights != AccessRight.None))).ToList();
        var list = new List<CompanyDto>();
        list.AddRange(companies.Select(CompanyDto.FromEntity));

        // The read-only wrapper stops callers from casting back and changing the list.
        return list.AsReadOnly();
    }
}
