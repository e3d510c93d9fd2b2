using QuadaNex.Application.Ports;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Queries;

/// <summary>
/// Every known employee tag.
/// </summary>
public sealed record GetEmployeeTagsQuery : IQuery<IReadOnlyList<string>>;

/// <summary>
/// The tag catalogue merged with the tags actually carried by employees: blanks
/// dropped, duplicates removed and sorted, both case-insensitively.
/// </summary>
public sealed class GetEmployeeTagsQueryHandler(
    IEmployeeRepository employees,
    IReferenceItemRepository references)
    : IHandler<GetEmployeeTagsQuery, IReadOnlyList<string>>
{
    public async Task<IReadOnlyList<string>> HandleAsync(
        GetEmployeeTagsQuery query, CancellationToken cancellationToken = default)
    {
        // Catalogue entries appear even when no employee carries them yet, and tags in use appear
        // even when absent from the catalogue.
        var items = await references.ListAsync(ReferenceKind.Tag, cancellationToken);
        var catalogue = items.Select(i => i.Label);
        var used = await employees.ListTagsAsync(cancellationToken);
        // Catalogue labels come first, so when two tags differ only by case, the catalogue
        // spelling is the one kept.
        return
        [
            .. catalogue.Concat(used)
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .Distinct(StringComparer.CurrentCultureIgnoreCase)
                .Order(StringComparer.CurrentCultureIgnoreCase)
        ];
    }
}
