/*
 * Loads every profile from the repository and returns them as DTOs, with the default profile first
 * and the rest ordered by name.
 */
using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;

namespace QuadaNex.Application.Queries;

/// <summary>Liste les profils.</summary>
public sealed class GetProfilesQueryHandler
    : IHandler<GetProfilesQuery, IReadOnlyList<ProfileDto>>
{
    private readonly IProfileRepository _repository;

    public GetProfilesQueryHandler(IProfileRepository repository)
    {
        _repository = repository;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ProfileDto>> HandleAsync(
        GetProfilesQuery query,
        CancellationToken cancellationToken = default)
    {
        IReadOnlyList<Domain.Entities.Profile> profiles = await _repository
            .ListAsync(cancellationToken);

        var result = new List<ProfileDto>();
        // Sorting a bool descending puts true before false, so for profiles "B" (default), "C" and
        // "A" the result is B, A, C.
        result.AddRange(profiles
            .OrderByDescending(p => p.IsDefault)   // le profil par défaut d'abord
            .ThenBy(p => p.Name)
            .Select(ProfileDto.FromEntity));

        // The list is wrapped as read-only, so callers cannot add to it through the returned
        // interface.
        return result.AsReadOnly();
    }
}
