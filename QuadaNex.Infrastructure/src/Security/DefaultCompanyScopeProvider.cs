using QuadaNex.Application.Ports;
using QuadaNex.Application.Security;

namespace QuadaNex.Infrastructure.Security;

/// <summary>
/// Le dossier en cours, choisi par <see cref="Select"/> et lu par les dépôts. Une seule instance
/// (singleton) sert les deux interfaces ; l'utilisateur est celui de la session ouverte.
/// </summary>
public sealed class DefaultCompanyScopeProvider(SecuritySession session) : ICompanyScopeProvider, ICompanyScopeSelector
{
    private Guid _companyId;

    /// <summary>Guid.Empty tant qu'aucun dossier n'est choisi.</summary>
    public Guid CurrentCompanyId => _companyId;

    /// <summary>L'identifiant de connexion du compte ouvert ; vide sans session.</summary>
    public string CurrentUserId => session.Account?.UserName ?? string.Empty;

    public void Select(Guid companyId) => _companyId = companyId;
}
