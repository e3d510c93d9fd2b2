namespace QuadaNex.Application.Security;

/// <summary>
/// What the client keeps between two pages: a token, and who it names.
/// </summary>
public sealed class SecuritySession
{
    /// <summary>
    /// Both properties start out null until the client fills them after a login.
    /// </summary>
    public string? Token { get; set; }
    public AccountDto? Account { get; set; }
}
