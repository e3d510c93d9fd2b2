/*
 * Handles sign-in, session checks, sign-out, password changes and the admin management of accounts
 * and their rights per company and module, all through the EF Core context. LoginAsync makes a
 * random token, stores only its hash in UserSessions with a 12-hour expiry, and returns the raw
 * token. Later calls read that token from the injected SecuritySession, hash it the same way and
 * look up the row. CurrentUserAsync is the shared gate that turns a session into an active user,
 * and RequireAdminAsync builds on it for listing, saving and resetting accounts.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.EntityFrameworkCore;
using QuadaNex.Application.Ports;
using QuadaNex.Application.Security;
using QuadaNex.Domain.Exceptions;
using QuadaNex.Infrastructure.Models;

namespace QuadaNex.Infrastructure.Security;

/// <summary>
/// Comptes, sessions et mots de passe. Une session est une ligne <c>UserSessions</c> qui ne garde
/// que l'empreinte SHA-256 (hexadécimale) du jeton remis au client ; le jeton lui-même voyage dans
/// <see cref="SecuritySession"/>.
/// </summary>
public sealed class AccountService(QuadaNexDbContext context, IPasswordHasher hasher, SecuritySession session) : IAccountService
{
    /// <summary>Le mot de passe d'un compte créé ou réinitialisé.</summary>
    private const string InitialPassword = "123456";

    /// <summary>Durée de vie d'une session.</summary>
    private static readonly TimeSpan SessionLifetime = TimeSpan.FromHours(12);

    /// <summary>
    /// Normalize makes "  alice " and "ALICE" match the same NormalizedUserName. Access is loaded
    /// so that ToDto can return the rights with the login result.
    /// </summary>
    public async Task<LoginResult> LoginAsync(LoginRequest request, CancellationToken cancellationToken = default)
    {
        var normalized = Normalize(request.UserName);
        var user = await context.Users.Include(x => x.Access)
            .FirstOrDefaultAsync(x => x.NormalizedUserName == normalized, cancellationToken);
        // An unknown name and a wrong password give the same message, and a null password is
        // checked as an empty string. The active flag is tested only after the password matches,
        // so the disabled message appears only with correct credentials.
        if (user is null || !hasher.Verify(user.PasswordHash, request.Password ?? string.Empty))
            throw new DomainException("Identifiant ou mot de passe incorrect.");
        if (!user.IsActive)
            throw new DomainException("Ce compte est désactivé.");

        // 32 random bytes encode to a 44-character Base64 token. Only its hash is stored, so the
        // table cannot give the token back and the client must keep it.
        var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        context.UserSessions.Add(new UserSessionEntity
        {
            TokenHash = HashToken(token),
            UserId = user.Id,
            ExpiresAt = DateTime.UtcNow.Add(SessionLifetime)
        });
        // The session row is saved before the token is returned, so the client's next call can
        // find it.
        await context.SaveChangesAsync(cancellationToken);
        return new LoginResult(token, ToDto(user));
    }

    /// <summary>Null sans jeton ; une session inconnue ou expirée demande de se reconnecter.</summary>
    public async Task<AccountDto?> CurrentAsync(CancellationToken cancellationToken = default)
    {
        // With no token this returns null instead of throwing. A token with no matching row, an
        // expired one or an inactive account still throws AuthenticationRequiredException through
        // CurrentUserAsync.
        if (session.Token is null)
            return null;
        return ToDto(await CurrentUserAsync(cancellationToken));
    }

    public async Task LogoutAsync(CancellationToken cancellationToken = default)
    {
        // Logout returns silently when there is no token or no matching row. Expiry is not
        // checked, so a matching row is deleted whether or not it has expired.
        if (session.Token is null)
            return;
        var hash = HashToken(session.Token);
        var row = await context.UserSessions.FirstOrDefaultAsync(x => x.TokenHash == hash, cancellationToken);
        if (row is null)
            return;
        context.UserSessions.Remove(row);
        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task ChangePasswordAsync(ChangePasswordRequest request, CancellationToken cancellationToken = default)
    {
        // A valid session is required, and the current password must verify before the new one is
        // accepted. Only a null or empty new password is rejected. The account's existing sessions
        // are left open.
        var user = await CurrentUserAsync(cancellationToken);
        if (!hasher.Verify(user.PasswordHash, request.CurrentPassword ?? string.Empty))
            throw new DomainException("Le mot de passe actuel est incorrect.");
        if (string.IsNullOrEmpty(request.NewPassword))
            throw new DomainException("Saisissez le nouveau mot de passe.");
        user.PasswordHash = hasher.Hash(request.NewPassword);
        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<AccountDto>> ListAsync(CancellationToken cancellationToken = default)
    {
        await RequireAdminAsync(cancellationToken);
        // The list is read with AsNoTracking and sorted by UserName. Rights come from the included
        // Access rows.
        var users = await context.Users.AsNoTracking().Include(x => x.Access)
            .OrderBy(x => x.UserName)
            .ToListAsync(cancellationToken);
        return [.. users.Select(ToDto)];
    }

    /// <summary>
    /// Crée (mot de passe 123456) ou modifie un compte ; ses droits sont remplacés par ceux de la
    /// demande.
    /// </summary>
    public async Task<AccountDto> SaveAsync(SaveAccountRequest request, CancellationToken cancellationToken = default)
    {
        await RequireAdminAsync(cancellationToken);
        if (string.IsNullOrWhiteSpace(request.UserName))
            throw new DomainException("Saisissez l'identifiant de l'utilisateur.");
        var normalized = Normalize(request.UserName);
        // The duplicate check skips the account being edited. On creation request.Id is null, so
        // any existing row with the same normalized name is a conflict.
        if (await context.Users.AnyAsync(x => x.NormalizedUserName == normalized && x.Id != request.Id, cancellationToken))
            throw new DomainException("Cet identifiant est déjà utilisé.");

        UserEntity user;
        if (request.Id is { } id)
        {
            user = await context.Users.Include(x => x.Access).FirstOrDefaultAsync(x => x.Id == id, cancellationToken)
                ?? throw new DomainException("Ce compte est introuvable.");
        }
        else
        {
            // A new account gets the hash of the initial password. It is added to the context so
            // that the final SaveChangesAsync inserts it together with its access rows.
            user = new UserEntity { Id = Guid.NewGuid(), PasswordHash = hasher.Hash(InitialPassword) };
            context.Users.Add(user);
        }

        user.UserName = request.UserName.Trim();
        user.NormalizedUserName = normalized;
        user.IsAdmin = request.IsAdmin;
        user.IsActive = request.IsActive;
        user.FullName = Blank(request.FullName);
        user.Email = Blank(request.Email);
        user.Phone = Blank(request.Phone);

        // Un droit par dossier et par module : ceux de la demande, les autres retirés.
        var wanted = request.Companies
            .SelectMany(c => c.Modules.Select(m => (c.CompanyId, Module: (int)m.Module, Rights: (int)m.Rights)))
            .DistinctBy(x => (x.CompanyId, x.Module))
            .ToList();
        // Rows whose (company, module) pair is not wanted are removed; ToList copies them first
        // because removing while iterating the collection would throw. Example: stored
        // (A,1),(A,2); request (A,2,rights 3),(B,1,rights 1) → (A,1) removed, (A,2) set to 3,
        // (B,1) added. For duplicate pairs, DistinctBy keeps the first.
        foreach (var gone in user.Access.Where(a => !wanted.Any(w => w.CompanyId == a.CompanyId && w.Module == a.Module)).ToList())
            user.Access.Remove(gone);
        foreach (var (companyId, module, rights) in wanted)
        {
            var current = user.Access.FirstOrDefault(a => a.CompanyId == companyId && a.Module == module);
            if (current is null)
                user.Access.Add(new UserAccessEntity { UserId = user.Id, CompanyId = companyId, Module = module, Rights = rights });
            else
                current.Rights = rights;
        }

        // One save writes the account fields and every access change together.
        await context.SaveChangesAsync(cancellationToken);
        return ToDto(user);
    }

    /// <summary>Remet le mot de passe à 123456 et ferme les sessions du compte.</summary>
    public async Task ResetPasswordAsync(Guid id, CancellationToken cancellationToken = default)
    {
        await RequireAdminAsync(cancellationToken);
        // Every session of the target account is deleted, including the caller's own when an admin
        // resets their own account.
        var user = await context.Users.FirstOrDefaultAsync(x => x.Id == id, cancellationToken)
            ?? throw new DomainException("Ce compte est introuvable.");
        user.PasswordHash = hasher.Hash(InitialPassword);
        context.UserSessions.RemoveRange(await context.UserSessions.Where(x => x.UserId == id).ToListAsync(cancellationToken));
        await context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>Le compte de la session en cours ; sans session valide, il faut se reconnecter.</summary>
    private async Task<UserEntity> CurrentUserAsync(CancellationToken cancellationToken)
    {
        if (session.Token is null)
            throw new AuthenticationRequiredException();
        var hash = HashToken(session.Token);
        var row = await context.UserSessions.FirstOrDefaultAsync(x => x.TokenHash == hash, cancellationToken);
        if (row is null)
            throw new AuthenticationRequiredException();
        // An expired row is deleted and saved before the exception, so the next call finds no row
        // at all.
        if (row.ExpiresAt <= DateTime.UtcNow)
        {
            context.UserSessions.Remove(row);
            await context.SaveChangesAsync(cancellationToken);
            throw new AuthenticationRequiredException();
        }

        var user = await context.Users.Include(x => x.Access).FirstOrDefaultAsync(x => x.Id == row.UserId, cancellationToken);
        // A deactivated account with a live session is rejected on its next call.
        if (user is null || !user.IsActive)
            throw new AuthenticationRequiredException();
        return user;
    }

    private async Task RequireAdminAsync(CancellationToken cancellationToken)
    {
        // A missing session throws AuthenticationRequiredException from CurrentUserAsync; a valid
        // non-admin session throws AccessDeniedException.
        if (!(await CurrentUserAsync(cancellationToken)).IsAdmin)
            throw new AccessDeniedException("Cette opération est réservée à l'administrateur.");
    }

    /// <summary>
    /// Access rows are grouped per company, and each group's modules are sorted by number. The
    /// stored ints are cast back to SecurityModule and AccessRight.
    /// </summary>
    private static AccountDto ToDto(UserEntity user) => new(
        user.Id, user.UserName, user.FullName, user.Email, user.Phone, user.IsAdmin, user.IsActive,
        [.. user.Access.GroupBy(a => a.CompanyId).Select(g => new CompanyAccess(
            g.Key, [.. g.OrderBy(a => a.Module).Select(a => new ModuleAccess((SecurityModule)a.Module, (AccessRight)a.Rights))]))]);

    /// <summary>
    /// A null name becomes an empty string, so it matches only an empty NormalizedUserName.
    /// </summary>
    private static string Normalize(string? userName) => (userName ?? string.Empty).Trim().ToUpperInvariant();

    /// <summary>
    /// A null or whitespace-only value becomes null; any other value is trimmed.
    /// </summary>
    private static string? Blank(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>SHA-256 du jeton en hexadécimal : 64 caractères.</summary>
    private static string HashToken(string token) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(token)));
}
