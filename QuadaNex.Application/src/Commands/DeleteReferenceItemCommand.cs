/*
 * Deletes a reference-list entry by id, and a missing id raises a DomainException. For a city, the
 * municipality list is scanned for any entry whose ParentId points at the city, and a match blocks
 * the deletion. Entries of any other kind are deleted with no dependency check.
 */
using QuadaNex.Application.Ports;
using QuadaNex.Domain;
using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Application.Commands;

// An entry removed from the reference lists.
public sealed record DeleteReferenceItemCommand(Guid Id);

public sealed class DeleteReferenceItemCommandHandler : IHandler<DeleteReferenceItemCommand, bool>
{
    private readonly IReferenceItemRepository _items;

    public DeleteReferenceItemCommandHandler(IReferenceItemRepository items) =>
        _items = items;

    public async Task<bool> HandleAsync(DeleteReferenceItemCommand command, CancellationToken cancellationToken = default)
    {
        var item = await _items.GetByIdAsync(command.Id, cancellationToken)
            ?? throw new DomainException("The entry does not exist.");

        // A city that still has municipalities cannot be deleted.
        if (item.Kind == ReferenceKind.City)
        {
            // Loads every municipality and filters in memory, so the work grows with the
            // municipalities of all cities, not only those of this one.
            var municipalities = await _items.ListAsync(ReferenceKind.Municipality, cancellationToken);
            if (municipalities.Any(m => m.ParentId == item.Id))
                throw new DomainException(
                    $"The city {item.Label} still has municipalities: delete them first.");
        }

        await _items.DeleteAsync(command.Id, cancellationToken);
        return true;
    }
}
