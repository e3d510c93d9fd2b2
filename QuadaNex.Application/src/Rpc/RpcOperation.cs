namespace QuadaNex.Application.Rpc;

/// <summary>
/// One row of the catalogue: a name, the two types it moves, and a way to run it
/// without the caller knowing anything about handlers. The invoker is built once,
/// so a call pays a dictionary lookup and two delegate hops — no reflection on the
/// path a user is waiting on.
/// </summary>
public sealed record RpcOperation(
    string Name,
    Type Input,
    Type Result,
    Func<IServiceProvider, object, CancellationToken, Task<object>> Invoke);
