using System.Net;
using System.Net.Http.Json;
using QuadaNex.Application.Rpc;
using QuadaNex.Application.Security;
using QuadaNex.Domain.Exceptions;

namespace QuadaNex.Client.Wpf.Services.Remote;

/// <summary>
/// Envoie chaque appel de handler au serveur : l'entrée, en JSON (<see cref="RpcJson"/>), sur
/// <c>api/rpc/{nom du type d'entrée}</c>, et le résultat revient de la même façon. Comme les
/// handlers locaux, chaque appel passe par <see cref="SessionRenewal"/>.
/// </summary>
internal sealed class RemoteHandlerInvoker(HttpClient http, SessionRenewal renewal) : IHandlerInvoker
{
    public Task<TResult> InvokeAsync<TInput, TResult>(TInput input, CancellationToken cancellationToken)
        where TInput : class
        => renewal.RunAsync(async () =>
        {
            using var response = await http.PostAsync(
                "api/rpc/" + typeof(TInput).Name, JsonContent.Create(input, options: RpcJson.Options), cancellationToken);
            await ThrowIfRefusedAsync(response, cancellationToken);
            return (await response.Content.ReadFromJsonAsync<TResult>(RpcJson.Options, cancellationToken))!;
        });

    /// <summary>
    /// Rend un refus du serveur sous l'exception de l'application, avec son message en français :
    /// 401 session à rouvrir, 403 droit manquant, 422 règle métier refusée.
    /// </summary>
    internal static async Task ThrowIfRefusedAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        if (response.IsSuccessStatusCode)
            return;
        var text = await response.Content.ReadAsStringAsync(cancellationToken);
        string? message = string.IsNullOrWhiteSpace(text) ? null : text;
        throw response.StatusCode switch
        {
            HttpStatusCode.Unauthorized => message is null ? new AuthenticationRequiredException() : new AuthenticationRequiredException(message),
            HttpStatusCode.Forbidden => message is null ? new AccessDeniedException() : new AccessDeniedException(message),
            HttpStatusCode.UnprocessableEntity when message is not null => new DomainException(message),
            _ => new HttpRequestException(
                message ?? $"Le serveur a répondu avec une erreur ({(int)response.StatusCode} {response.ReasonPhrase}).",
                null, response.StatusCode)
        };
    }
}
