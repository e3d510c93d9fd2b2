using QuadaNex.Application.Dto;
using QuadaNex.Application.Ports;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Commands;

/// <summary>
/// Creates a city, municipality or neighbourhood, or updates it when informed.
/// </summary>
public sealed record SaveReferenceItemCommand(
    Guid? Id,
    ReferenceKind Kind,
    string? Code,
    string Label,
    Guid? ParentId);

/// <summary>
/// Handles the saving of a reference entry.
/// </summary>
public sealed class SaveReferenceItemCommandHandler(
    IReferenceItemRepository items,
    ICompanyScopeProvider companyScope)
    : IHandler<SaveReferenceItemCommand, ReferenceItemDto>
{
    /// <inheritdoc />
    public async Task<ReferenceItemDto> HandleAsync(
        SaveReferenceItemCommand c, CancellationToken cancellationToken = default)
    {
        ReferenceItem item;
        if (c.Id is Guid id)
        {
            // A missing identifier is an error rather than an implicit create.
            item = await items.GetByIdAsync(id, cancellationToken)
                ?? throw new Domain.Exceptions.DomainException("The entry does not exist.");

            // The level of an existing entry does not change.
            if (item.Kind != c.Kind)
                throw new Domain.Exceptions.DomainException("The kind of an entry cannot change.");

            // The parent check below runs after the update, so it applies to the new parent value.
            item.Update(c.Code, c.Label, c.ParentId);
        }
        else
        {
            // A new entry takes its company from the current scope.
            item = new ReferenceItem(companyScope.CurrentCompanyId, c.Kind, c.Code, c.Label, c.ParentId);
        }

        // A parent, when given, must be an existing city.
        if (item.ParentId is Guid parentId
            && await items.GetByIdAsync(parentId, cancellationToken) is not { Kind: ReferenceKind.City })
            throw new Domain.Exceptions.DomainException("The city of the municipality does not exist.");

        // Peers are limited to the same kind and exclude the item itself, so saving an unchanged
        // entry does not clash with its own label or code.
        IReadOnlyList<ReferenceItem> peers = (await items.ListAsync(c.Kind, cancellationToken))
            .Where(i => i.Id != item.Id)
            .ToList();

        // A label is unique under one parent; the same label under a
        // different parent is allowed.
        if (peers.Any(i => i.ParentId == item.ParentId
            && string.Equals(i.Label, item.Label, StringComparison.CurrentCultureIgnoreCase)))
            throw new Domain.Exceptions.DomainException($"{item.Label} already exists.");

        // A code is unique among the entries of the same kind. A code is
        // optional, and several entries may omit it.
        if (item.Code is not null
            && peers.Any(i => string.Equals(i.Code, item.Code, StringComparison.OrdinalIgnoreCase)))
            throw new Domain.Exceptions.DomainException($"The code {item.Code} is already used.");

        // Saving happens only after the parent, label and code checks all pass.
        await items.SaveAsync(item, cancellationToken);
        return ReferenceItemDto.FromEntity(item);
    }
}
