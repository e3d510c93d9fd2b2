using Microsoft.Extensions.DependencyInjection;
using QuadaNex.Application;

namespace QuadaNex.Client.Wpf.Services.Local;

/// <summary>
/// Résout les handlers applicatifs depuis la portée client.
///
/// Une portée propre est ouverte pour chaque invocation : le handler et ses
/// dépendances scopées sont résolus dans la même portée, libérée à la fin de l'appel.
/// </summary>
internal sealed class LocalHandlerInvoker(IServiceScopeFactory scopeFactory) : IHandlerInvoker
{
    private readonly IServiceScopeFactory scopeFactory = scopeFactory;

    /// <summary>
    /// Each call opens its own scope. Scoped dependencies are therefore never shared between calls.
    /// </summary>
    public async Task<TResult> InvokeAsync<TInput, TResult>(TInput input, CancellationToken cancellationToken)
        where TInput : class
    {
        // The scope lives until the handler's task completes, because the result is awaited before
        // the method returns.
        using var scope = scopeFactory.CreateScope();
        // Throws if no handler is registered for this input and result pair.
        var handler = scope.ServiceProvider.GetRequiredService<IHandler<TInput, TResult>>();
        return await handler.HandleAsync(input, cancellationToken);
    }
}
