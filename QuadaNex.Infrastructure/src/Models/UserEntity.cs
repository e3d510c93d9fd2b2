namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Table <c>User</c> — compte d'accès à l'application ; ses droits par dossier et par module sont
/// dans <see cref="Access"/>.
/// </summary>
public sealed class UserEntity
{
    public Guid Id { get; set; }
    public string UserName { get; set; } = null!;

    /// <summary>Le nom en majuscules, pour la recherche à la connexion.</summary>
    public string? NormalizedUserName { get; set; }

    /// <summary>Le hachage du mot de passe, jamais le mot de passe lui-même.</summary>
    public string PasswordHash { get; set; } = null!;

    public string? FullName { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public bool IsAdmin { get; set; }
    public bool IsActive { get; set; }

    public ICollection<UserAccessEntity> Access { get; set; } = [];
}
