using System.Net.Http.Headers;
using QuadaNex.Application.Ports;
using QuadaNex.Application.Security;

namespace QuadaNex.Client.Wpf.Services.Remote;

/// <summary>
/// Joint à chaque requête vers le serveur le jeton de la session (<c>Authorization: Bearer</c>) et
/// le dossier en cours (<see cref="CompanyHeader"/>). Passé tel quel au <c>HttpClient</c>, il pose
/// lui-même son gestionnaire interne.
/// </summary>
internal sealed class SecurityHttpHandler(SecuritySession session, ICompanyScopeProvider companyScope)
    : DelegatingHandler(new SocketsHttpHandler())
{
    internal const string CompanyHeader = "X-QuadaNex-Company";

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Lus à chaque envoi : une reconnexion ou un changement de dossier vaut pour l'appel suivant.
        if (session.Token is { } token)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        if (companyScope.CurrentCompanyId != Guid.Empty)
            request.Headers.Add(CompanyHeader, companyScope.CurrentCompanyId.ToString());
        return base.SendAsync(request, cancellationToken);
    }
}
