using QuadaNex.Domain.Entities;

namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Persistence shape of the tenant's configurable booking accounts — the domain
/// <see cref="AccountingSettings"/> account map, stored as one JSON object.
/// </summary>
public sealed class AccountingSettingsEntity
{
    /// <summary>Primary key.</summary>
    public Guid Id { get; set; }

    /// <summary>Tenant scope.</summary>
    public Guid CompanyId { get; set; }

    /// <summary>
    /// The account key -> account number map, serialised as one JSON object.
    /// Defaults to "{}".
    /// </summary>
    public string AccountsJson { get; set; } = "{}";
}
