/*
 * Implements the account service over HTTP. Every public method names a path under api/account/
 * and goes through SendCoreAsync, which sends the optional JSON body and turns a refusal into the
 * application's exception via RemoteHandlerInvoker.ThrowIfRefusedAsync. ReadAsync then
 * deserializes the body, while SendAsync only releases the response.
 */
using System.Net.Http.Json;
using QuadaNex.Application.Rpc;
using QuadaNex.Application.Security;

namespace QuadaNex.Client.Wpf.Services.Remote;

/// <summary>
/// Les comptes et les sessions, sur les routes <c>api/account/…</c> du serveur. Comme en local, la
/// connexion et la déconnexion passent sans renouvellement de session, les autres appels par
/// <see cref="SessionRenewal"/>.
/// </summary>
internal sealed class RemoteAccountService(HttpClient http, SessionRenewal renewal) : IAccountService
{
    /// <summary>
    /// A relative path, resolved against the HttpClient's BaseAddress.
    /// </summary>
    private const string Route = "api/account/";

    public Task<LoginResult> LoginAsync(LoginRequest request, CancellationToken cancellationToken = default)
        => ReadAsync<LoginResult>(HttpMethod.Post, "login", request, cancellationToken);

    public Task<AccountDto?> CurrentAsync(CancellationToken cancellationToken = default)
        => renewal.RunAsync(() => ReadAsync<AccountDto?>(HttpMethod.Get, "current", null, cancellationToken));

    public Task LogoutAsync(CancellationToken cancellationToken = default)
        => SendAsync(HttpMethod.Post, "logout", null, cancellationToken);

    public Task ChangePasswordAsync(ChangePasswordRequest request, CancellationToken cancellationToken = default)
        => renewal.RunAsync(() => SendAsync(HttpMethod.Post, "password", request, cancellationToken));

    public Task<IReadOnlyList<AccountDto>> ListAsync(CancellationToken cancellationToken = default)
        => renewal.RunAsync(() => ReadAsync<IReadOnlyList<AccountDto>>(HttpMethod.Get, "list", null, cancellationToken));

    public Task<AccountDto> SaveAsync(SaveAccountRequest request, CancellationToken cancellationToken = default)
        => renewal.RunAsync(() => ReadAsync<AccountDto>(HttpMethod.Post, "save", request, cancellationToken));

    /// <summary>
    /// The id is written in the Guid default hyphenated form, so the route becomes api/account/
    /// followed by a 36-character id and /reset-password.
    /// </summary>
    public Task ResetPasswordAsync(Guid id, CancellationToken cancellationToken = default)
        => renewal.RunAsync(() => SendAsync(HttpMethod.Post, $"{id}/reset-password", null, cancellationToken));

    private async Task<T> ReadAsync<T>(HttpMethod method, string path, object? body, CancellationToken cancellationToken)
    {
        // The response is disposed once its body has been read into T. A JSON null body makes the
        // null-forgiving result null even for a non-nullable T.
        using var response = await SendCoreAsync(method, path, body, cancellationToken);
        return (await response.Content.ReadFromJsonAsync<T>(RpcJson.Options, cancellationToken))!;
    }

    /// <summary>
    /// No body is read: the response is disposed as soon as the status check has passed.
    /// </summary>
    private async Task SendAsync(HttpMethod method, string path, object? body, CancellationToken cancellationToken)
        => (await SendCoreAsync(method, path, body, cancellationToken)).Dispose();

    private async Task<HttpResponseMessage> SendCoreAsync(HttpMethod method, string path, object? body, CancellationToken cancellationToken)
    {
        // A null body sends no content; otherwise the body is serialized under its runtime type
        // with RpcJson.Options. The request is disposed on return, while the response outlives it
        // and goes to the caller.
        using var request = new HttpRequestMessage(method, Route + path)
        {
            Content = body is null ? null : JsonContent.Create(body, body.GetType(), options: RpcJson.Options)
        };
        var response = await http.SendAsync(request, cancellationToken);
        // HttpClient.SendAsync does not throw on error statuses. This check turns 401, 403 and 422
        // (the last only with a message) into AuthenticationRequiredException,
        // AccessDeniedException and DomainException.
        await RemoteHandlerInvoker.ThrowIfRefusedAsync(response, cancellationToken);
        return response;
    }
}
