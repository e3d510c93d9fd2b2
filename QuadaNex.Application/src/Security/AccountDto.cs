namespace QuadaNex.Application.Security;

/// <summary>Un compte utilisateur et ses droits par dossier et par module.</summary>
public sealed record AccountDto(
    Guid Id,
    string UserName,
    string? FullName,
    string? Email,
    string? Phone,
    bool IsAdmin,
    bool IsActive,
    IReadOnlyList<CompanyAccess> Companies)
{
    /// <summary>Le nom affiché : le nom complet, sinon l'identifiant.</summary>
    public string DisplayName => string.IsNullOrWhiteSpace(FullName) ? UserName : FullName;

    /// <summary>Un administrateur peut tout ; sinon, les droits cochés pour ce module de ce dossier.</summary>
    public bool Can(Guid companyId, SecurityModule module, AccessRight right)
    {
        if (IsAdmin) return true;
        var rights = Companies.FirstOrDefault(c => c.CompanyId == companyId)?
            .Modules.FirstOrDefault(m => m.Module == module)?.Rights ?? AccessRight.None;
        return right != AccessRight.None && (rights & right) == right;
    }
}

/// <summary>Les droits d'un compte sur un dossier.</summary>
public sealed record CompanyAccess(Guid CompanyId, IReadOnlyList<ModuleAccess> Modules);

/// <summary>Les droits d'un compte sur un module d'un dossier.</summary>
public sealed record ModuleAccess(SecurityModule Module, AccessRight Rights);

public sealed record LoginRequest(string UserName, string Password);

public sealed record LoginResult(string Token, AccountDto Account);

public sealed record ChangePasswordRequest(string CurrentPassword, string NewPassword);

/// <summary>Aucune session ouverte, ou la session a expiré : il faut se reconnecter.</summary>
public sealed class AuthenticationRequiredException : Exception
{
    public AuthenticationRequiredException(string message = "Votre session a expiré. Veuillez vous reconnecter.") : base(message)
    {
    }
}
