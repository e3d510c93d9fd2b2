using System.Collections.ObjectModel;

namespace QuadaNex.Infrastructure.Repositories;

/// <summary>Une liste lue d'un bloc, rendue en lecture seule sans copie.</summary>
internal sealed class BulkPage<T>(IList<T> items) : ReadOnlyCollection<T>(items);
