using Microsoft.EntityFrameworkCore;

namespace QuadaNex.Infrastructure.Persistence;

/// <summary>
/// Small sync helpers the repositories share for a tracked child collection.
/// </summary>
internal static class ChildSync
{
    /// <summary>
    /// Syncs a tracked child collection: removes and deletes children the aggregate no longer carries,
    /// then, for each incoming child, copies its values onto a matching existing child; otherwise the
    /// new child is appended to the collection and marked Added.
    /// </summary>
    public static void Sync<TEntity>(DbContext context, ICollection<TEntity> existing, IEnumerable<TEntity> incoming, Func<TEntity, Guid> id)
        where TEntity : class
    {
        // Incoming is materialised once because it is scanned for every existing child and again
        // below.
        List<TEntity> wanted = incoming.ToList();
        // Iterating over a copy lets children be removed from existing during the loop.
        foreach (TEntity gone in existing.ToList().Where(e => wanted.All(w => id(w) != id(e))))
        {
            existing.Remove(gone);
            context.Remove(gone);
        }

        foreach (TEntity item in wanted)
        {
            TEntity? current = existing.FirstOrDefault(e => id(e) == id(item));
            if (current is null)
            {
                existing.Add(item);
                context.Entry(item).State = EntityState.Added;
            }
            else
            {
                // Values are copied onto the already tracked instance, so the incoming object is
                // never attached and two instances never share a key.
                context.Entry(current).CurrentValues.SetValues(item);
            }
        }
    }
}
