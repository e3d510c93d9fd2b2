using System.Collections.Concurrent;
using QuadaNex.Application;

namespace QuadaNex.Client.Wpf.Services;

/// <summary>
/// Valeurs partagées entre écrans lors d'une navigation. <see cref="Take{T}"/> lit et retire la
/// valeur en une seule opération.
/// </summary>
internal sealed class NavigationContext : INavigationContext
{
    /// <summary>
    /// Keys are compared ordinally, so case and culture differences give distinct entries.
    /// </summary>
    private readonly ConcurrentDictionary<string, object> _values = new(StringComparer.Ordinal);

    public void Set(string key, object value) => _values[key] = value;

    public object? Get(string key) => _values.TryGetValue(key, out object? value) ? value : null;

    /// <summary>
    /// A value stored under another type yields default rather than throwing, and is left in place.
    /// </summary>
    public T? Get<T>(string key) => _values.TryGetValue(key, out object? value) && value is T typed ? typed : default;

    /// <summary>
    /// The removal and the read happen together, so a value handed over between screens is consumed
    /// once even if two callers race for it.
    /// </summary>
    public T? Take<T>(string key) => _values.TryRemove(key, out object? value) && value is T typed ? typed : default;

    public void Remove(string key) => _values.TryRemove(key, out _);

    public bool Contains(string key) => _values.ContainsKey(key);

    public void Clear() => _values.Clear();
}
