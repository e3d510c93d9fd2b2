using QuadaNex.Application.Ports;
using QuadaNex.Application.Security;

namespace QuadaNex.Client.Wpf.Services;

/// <summary>
/// Service partagé : l'habilitation de l'utilisateur connecté, en un seul endroit.
/// </summary>
public sealed class ClientAccess(SecuritySession session, ICompanyScopeProvider companyScope)
{
    /// <summary>Le compte authentifié, absent avant connexion.</summary>
    public AccountDto? Account => session.Account;

    /// <summary>Vrai pour un administrateur.</summary>
    public bool IsAdmin => Account?.IsAdmin ?? false;

    /// <summary>Vrai si le compte peut exercer <paramref name="right"/> sur <paramref name="module"/> dans la société courante.</summary>
    public bool Can(SecurityModule module, AccessRight right) => Account?.Can(companyScope.CurrentCompanyId, module, right) ?? false;
}
