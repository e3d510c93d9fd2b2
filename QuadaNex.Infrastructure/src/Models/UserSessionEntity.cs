namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// UserSession table: authentication sessions, keyed by token hash.
/// </summary>
public sealed class UserSessionEntity
{
    /// <summary>
    /// The session is keyed by the hash, so the raw token is not stored.
    /// </summary>
    public string TokenHash { get; set; } = null!;

    public Guid UserId { get; set; }

    public DateTime ExpiresAt { get; set; }
}
