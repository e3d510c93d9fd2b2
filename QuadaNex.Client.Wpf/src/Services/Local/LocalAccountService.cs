/*
 * Forwards each account and session call to an AccountService resolved from a fresh DI scope that
 * lives only for that call. Login and logout go straight through Call, while every other operation
 * goes through Run, which hands SessionRenewal.RunAsync a delegate rather than a started task, so
 * each time that delegate is invoked it opens its own scope.
 */
using Microsoft.Extensions.DependencyInjection;
using QuadaNex.Application.Security;
using QuadaNex.Infrastructure.Security;

namespace QuadaNex.Client.Wpf.Services.Local;

/// <summary>
/// Service des comptes et des sessions. Chaque appel ouvre son <c>IServiceScope</c> :
/// le contexte est scopé.
/// </summary>
internal sealed class LocalAccountService(IServiceScopeFactory scopes, SessionRenewal renewal) : IAccountService
{
    private async Task<T> Call<T>(Func<IAccountService, Task<T>> action)
    {
        // The scope is disposed only after the awaited action completes, so the resolved service
        // stays usable for the whole asynchronous call.
        using var scope = scopes.CreateScope();
        return await action(scope.ServiceProvider.GetRequiredService<AccountService>());
    }

    /// <summary>
    /// The non-generic overload reuses the generic one with a dummy true result, so scope handling
    /// is written only once.
    /// </summary>
    private Task Call(Func<IAccountService, Task> action)
        => Call<bool>(async s => { await action(s); return true; });

    private Task<T> Run<T>(Func<IAccountService, Task<T>> action) => renewal.RunAsync(() => Call(action));

    private Task Run(Func<IAccountService, Task> action) => renewal.RunAsync(() => Call(action));

    public Task<LoginResult> LoginAsync(LoginRequest request, CancellationToken cancellationToken = default)
        => Call(s => s.LoginAsync(request, cancellationToken));

    public Task<AccountDto?> CurrentAsync(CancellationToken cancellationToken = default)
        => Run(s => s.CurrentAsync(cancellationToken));

    public Task LogoutAsync(CancellationToken cancellationToken = default)
        => Call(s => s.LogoutAsync(cancellationToken));

    public Task ChangePasswordAsync(ChangePasswordRequest request, CancellationToken cancellationToken = default)
        => Run(s => s.ChangePasswordAsync(request, cancellationToken));

    public Task<IReadOnlyList<AccountDto>> ListAsync(CancellationToken cancellationToken = default)
        => Run(s => s.ListAsync(cancellationToken));

    public Task<AccountDto> SaveAsync(SaveAccountRequest request, CancellationToken cancellationToken = default)
        => Run(s => s.SaveAsync(request, cancellationToken));

    public Task ResetPasswordAsync(Guid id, CancellationToken cancellationToken = default)
        => Run(s => s.ResetPasswordAsync(id, cancellationToken));
}
