using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using QuadaNex.Application.Security;

namespace QuadaNex.Application.Rpc;

/// <summary>
/// The network face of the application layer: every handler the server can be asked
/// to run, addressed by the name of its input — which is already the UI's vocabulary —
/// and by nothing else.
///
/// Naming the endpoint after the use case rather than after a CRUD verb is deliberate:
/// a screen never says "update customer 7", it says "save this and then recompute the
/// payslips it belongs to".
/// </summary>
public static class RpcCatalog
{
    // The size ceiling for the inputs listed in LargeInputs.
    public const long LargeInputMaxBytes = 1_073_741_824L;

    /// <summary>Evaluated once: assembly scanning is not something to do per request.</summary>
    private static readonly Lazy<IReadOnlyDictionary<string, RpcOperation>> Operations = new(Build);

    // Names of inputs that only ever run on the client's own databases: they are never
    // exposed over the network.
    private static readonly HashSet<string> LocalOnly = new(StringComparer.Ordinal)
    {
        nameof(QuadaNex.Application.Commands.BackupDatabaseCommand),
        nameof(QuadaNex.Application.Commands.RestoreDatabaseCommand)
    };

    // Inputs that exist across companies, so they run against no company's database.
    private static readonly HashSet<string> CompanyAgnostic = new(StringComparer.Ordinal)
    {
        nameof(QuadaNex.Application.Queries.GetCompaniesQuery),
        nameof(QuadaNex.Application.Commands.CreateCompanyCommand),
        nameof(QuadaNex.Application.Queries.PreviewCompanyRestoreQuery),
        nameof(QuadaNex.Application.Commands.RestoreCompanyCommand),
        nameof(QuadaNex.Application.Commands.DeleteCompanyCommand)
    };

    // Inputs that carry a whole company backup, not a query: they are allowed a larger
    // envelope. Anything else keeps the ordinary ceiling.
    private static readonly HashSet<string> LargeInputs = new(StringComparer.Ordinal)
    {
        nameof(QuadaNex.Application.Queries.PreviewCompanyRestoreQuery),
        nameof(QuadaNex.Application.Commands.RestoreCompanyCommand)
    };

    /// <summary>
    /// Returns a fresh list on every call, so a caller can keep or change it without touching the
    /// catalogue.
    /// </summary>
    public static IReadOnlyCollection<RpcOperation> All => Operations.Value.Values.ToList();

    /// <summary>
    /// Lookup is ordinal, so the name must match the input type's short name exactly, case
    /// included.
    /// </summary>
    public static bool TryGet(string name, out RpcOperation operation)
        => Operations.Value.TryGetValue(name, out operation!);

    /// <summary>
    /// Whether the named input runs against no company's database.
    /// </summary>
    public static bool IsCompanyAgnostic(string name) => CompanyAgnostic.Contains(name);

    /// <summary>
    /// Whether the named input carries a whole company backup rather than a query: such a
    /// call is allowed a larger envelope.
    /// </summary>
    public static bool IsLargeInput(string name) => LargeInputs.Contains(name);

    /// <summary>
    /// Runs once through the Lazy field; if it throws, Lazy caches the exception and every later
    /// lookup rethrows it. Only the short type name is used as the key, so inputs with the same
    /// name in different namespaces collide and stop the build.
    /// </summary>
    private static Dictionary<string, RpcOperation> Build()
    {
        // The handlers live in the assembly that declares the handler interface.
        var assembly = typeof(IHandler<,>).Assembly;
        var map = new Dictionary<string, RpcOperation>(StringComparer.Ordinal);

        // Open generic and abstract classes cannot be resolved as a concrete handler, so they are
        // filtered out before their interfaces are read.
        foreach (var type in assembly.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false, IsGenericTypeDefinition: false }))
        {
            // One class may implement IHandler for several inputs; each closed interface becomes
            // its own entry.
            foreach (var closed in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandler<,>)))
            {
                // Skips interfaces still carrying a type parameter, since MakeGenericMethod needs
                // concrete types.
                if (closed.ContainsGenericParameters) continue;

                var input = closed.GenericTypeArguments[0];
                var result = closed.GenericTypeArguments[1];

                // Local-only inputs are never served over the network.
                if (LocalOnly.Contains(input.Name))
                    continue;

                // The name is the whole address: two handlers taking inputs of the same
                // name would make the endpoint ambiguous, and that is better discovered
                // here than served — a use case is addressed by what it asks for.
                if (map.ContainsKey(input.Name))
                    throw new InvalidOperationException($"Two use cases are named {input.Name}: the network address would be ambiguous.");

                // Binds the generic InvokeAsync to this pair of types once here, so a request only
                // calls the stored delegate.
                var method = typeof(RpcCatalog)
                    .GetMethod(nameof(InvokeAsync), BindingFlags.NonPublic | BindingFlags.Static)!
                    .MakeGenericMethod(input, result);

                // Task<object> matches the delegate signature exactly, so CreateDelegate binds
                // without a conversion step.
                map[input.Name] = new RpcOperation(
                    input.Name, input, result,
                    (Func<IServiceProvider, object, CancellationToken, Task<object>>)Delegate.CreateDelegate(
                        typeof(Func<IServiceProvider, object, CancellationToken, Task<object>>), method));
            }
        }

        return map;
    }

    /// <summary>
    /// The cast to TInput throws InvalidCastException if the deserialized object is not the
    /// registered input type. GetRequiredService throws when no handler is registered in the
    /// container, even though the type was found in the assembly.
    /// </summary>
    private static async Task<object> InvokeAsync<TInput, TResult>(IServiceProvider services, object input, CancellationToken cancellationToken)
        where TInput : class
    {
        var handler = services.GetRequiredService<IHandler<TInput, TResult>>();

        // Awaiting boxes a value-type result into object, which is what the shared delegate shape
        // requires.
        return await handler.HandleAsync((TInput)input, cancellationToken).ConfigureAwait(false);
    }
}
