namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// UserAccess table: per-user rights by module within a company.
/// </summary>
public sealed class UserAccessEntity
{
    public Guid UserId { get; set; }

    public Guid CompanyId { get; set; }

    public int Module { get; set; }

    /// <summary>
    /// Rights is an integer held per user, company and module.
    /// </summary>
    public int Rights { get; set; }
}
