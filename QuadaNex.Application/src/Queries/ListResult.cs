using System.Collections;

namespace QuadaNex.Application.Queries;

/// <summary>Une liste en lecture seule posée sur une liste.</summary>
public sealed class ListResult<T>(List<T> items) : IReadOnlyList<T>
{
    public T this[int index] => items[index];
    public int Count => items.Count;
    public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
