namespace QuadaNex.Application;

/// <summary>Un cas d'usage : une entrée, un résultat, asynchrone.</summary>
public interface IHandler<in TInput, TResult>
    where TInput : class
{
    /// <summary>
    /// Cancellation is optional and defaults to none.
    /// </summary>
    Task<TResult> HandleAsync(TInput input, CancellationToken cancellationToken = default);
}
