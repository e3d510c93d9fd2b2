/*
 * Declares the application contract for accounts: signing in, reading and ending the current
 * session, changing one's own password, listing and saving accounts, and resetting an account's
 * password, all asynchronous with optional cancellation.
 */
namespace QuadaNex.Application.Security;

/// <summary>Service applicatif : authentification, session, gestion des comptes et mots de passe.</summary>
public interface IAccountService
{
    Task<LoginResult> LoginAsync(LoginRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Callers must handle a null result, when no account is returned.
    /// </summary>
    Task<AccountDto?> CurrentAsync(CancellationToken cancellationToken = default);
    Task LogoutAsync(CancellationToken cancellationToken = default);
    Task ChangePasswordAsync(ChangePasswordRequest request, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<AccountDto>> ListAsync(CancellationToken cancellationToken = default);
    Task<AccountDto> SaveAsync(SaveAccountRequest request, CancellationToken cancellationToken = default);
    Task ResetPasswordAsync(Guid id, CancellationToken cancellationToken = default);
}
