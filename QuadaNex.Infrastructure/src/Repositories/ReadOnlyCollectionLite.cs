using System.Collections.ObjectModel;

namespace QuadaNex.Infrastructure.Repositories;

/// <summary>Une vue en lecture seule sur une liste, sans copie.</summary>
internal sealed class ReadOnlyCollectionLite<T>(IList<T> items) : ReadOnlyCollection<T>(items);
