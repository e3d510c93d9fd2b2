using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Queries;

/// <summary>Liste les éléments de nomenclature, filtrés éventuellement par type.</summary>
/// <param name="Kind">
/// Type recherché ; <see langword="null"/> retourne tous les éléments.
/// </param>
public sealed record GetReferenceItemsQuery(ReferenceKind? Kind = null);

/// <summary>Exécute les requêtes sur les éléments de nomenclature.</summary>
public sealed class GetReferenceItemsQueryHandler
    : IHandler<GetReferenceItemsQuery, IReadOnlyList<ReferenceItemDto>>
{
    private readonly IReferenceItemRepository _items;

    public GetReferenceItemsQueryHandler(IReferenceItemRepository items)
    {
        _items = items;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ReferenceItemDto>> HandleAsync(
        GetReferenceItemsQuery query,
        CancellationToken cancellationToken = default)
    {
        var result = new List<ReferenceItemDto>();
        // A null kind asks the repository for every item, with no filter by type.
        IReadOnlyList<Domain.Entities.ReferenceItem> items = await _items
            .ListAsync(query.Kind, cancellationToken);

        // Labels are sorted case-insensitively under the current culture, so the order can differ
        // from one machine's culture to another; for example "apple" and "Banana" sort before
        // "cherry".
        result.AddRange(items
            .OrderBy(i => i.Label, StringComparer.CurrentCultureIgnoreCase)
            .Select(ReferenceItemDto.FromEntity));

        return result.AsReadOnly();
    }
}
