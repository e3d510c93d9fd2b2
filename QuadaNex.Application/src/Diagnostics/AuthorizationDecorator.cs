using QuadaNex.Application.Ports;
using QuadaNex.Application.Queries;
using QuadaNex.Application.Security;

namespace QuadaNex.Application.Diagnostics;

/// <summary>
/// Entre la journalisation et l'audit : sans compte connecté, ou quand sa session a expiré, l'appel
/// demande une reconnexion ; un administrateur passe ; sinon le compte doit avoir, sur le dossier en
/// cours, le droit que <see cref="PermissionRules"/> donne à l'entrée. La liste des dossiers reste
/// ouverte à tout compte connecté : elle ne lui rend que les siens.
/// </summary>
internal sealed class AuthorizationDecorator<TInput, TResult>(
    IHandler<TInput, TResult> inner, SecuritySession session, ICompanyScopeProvider companyScope,
    IAccountService? accounts = null) : IHandler<TInput, TResult>
    where TInput : class
{
    public async Task<TResult> HandleAsync(TInput input, CancellationToken cancellationToken = default)
    {
        // Le service des comptes relit la session : c'est lui qui sait qu'elle a expiré.
        var account = (accounts is null || session.Token is null ? session.Account : await accounts.CurrentAsync(cancellationToken))
            ?? throw new AuthenticationRequiredException();
        if (!account.IsAdmin && input is not GetCompaniesQuery)
        {
            var (module, right) = PermissionRules.For(input);
            if (!account.Can(companyScope.CurrentCompanyId, module, right))
                throw new AccessDeniedException();
        }
        return await inner.HandleAsync(input, cancellationToken);
    }
}
