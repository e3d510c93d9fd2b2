/*
 * Base for local services: it stores the handler invoker, and HandleAsync forwards an input and
 * token to it, returning the invoker's task directly.
 */
namespace QuadaNex.Client.Wpf.Services.Local;

internal abstract class LocalServiceBase
{
    private readonly IHandlerInvoker _invoker;

    protected LocalServiceBase(IHandlerInvoker invoker)
    {
        _invoker = invoker;
    }

    protected Task<TResult> HandleAsync<TInput, TResult>(TInput input, CancellationToken cancellationToken)
        where TInput : class =>
        _invoker.InvokeAsync<TInput, TResult>(input, cancellationToken);
}
