namespace QuadaNex.Application.Security;

/// <summary>
/// Creating or changing an account — and, when there is one yet, the employee it
/// represents. Same write token as the rest of the administration: it is the server
/// that decides which password to keep and on which databases to touch <c>ACCOUNT</c>.
/// </summary>
public sealed record SaveAccountRequest(
    Guid? Id,
    string UserName,
    bool IsAdmin,
    bool IsActive,
    IReadOnlyList<CompanyAccess> Companies,
    // The person behind the login. All three optional.
    string? FullName = null,
    string? Email = null,
    string? Phone = null);
