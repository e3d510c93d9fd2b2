/*
 * Answers the numbering-policies query by loading every policy from the repository and mapping
 * each entity to a DTO, keeping the order the repository returns them in.
 */
using System.Collections.ObjectModel;
using QuadaNex.Application.Dto;

namespace QuadaNex.Application.Queries;

public sealed record GetNumberingPoliciesQuery;

public sealed class GetNumberingPoliciesQueryHandler(
    QuadaNex.Application.Ports.INumberingPolicyRepository repository)
    : IHandler<GetNumberingPoliciesQuery, IReadOnlyList<NumberingPolicyDto>>
{
    public async Task<IReadOnlyList<NumberingPolicyDto>> HandleAsync(
        GetNumberingPoliciesQuery query, CancellationToken cancellationToken = default)
    {
        var policies = await repository.ListAsync(cancellationToken);
        var items = new List<NumberingPolicyDto>();
        items.AddRange(policies.Select(NumberingPolicyDto.FromEntity));
        // Callers get a read-only wrapper over the list, so casting the result back to a list
        // still cannot add or remove items.
        return new ReadOnlyCollection<NumberingPolicyDto>(items);
    }
}
