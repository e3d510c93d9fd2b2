namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Table <c>Company</c> — un dossier (entreprise). Le compte bancaire de paie, les comptes
/// bancaires et les identifiants des autres organismes sont stockés en JSON.
/// </summary>
public sealed class CompanyEntity
{
    public Guid Id { get; set; }
    public string Name { get; set; } = null!;
    public string Code { get; set; } = null!;
    public int? LegalStatus { get; set; }
    public string? IceNumber { get; set; }
    public string? RcNumber { get; set; }
    public string? IfNumber { get; set; }
    public string? TpNumber { get; set; }
    public string? CnssNumber { get; set; }
    public decimal? Capital { get; set; }

    /// <summary>Le compte bancaire de paie, en JSON.</summary>
    public string? BankAccount { get; set; }

    public string? Mobile { get; set; }
    public string? Phone { get; set; }
    public string? Fax { get; set; }
    public string? Email { get; set; }
    public string? LogoPath { get; set; }
    public bool IsActive { get; set; }

    /// <summary>L'adresse du siège ; la clé étrangère est portée par le dossier.</summary>
    public AddressEntity? Address { get; set; }

    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public string? CreatedBy { get; set; }
    public string? UpdatedBy { get; set; }

    /// <summary>Tous les comptes bancaires, en JSON ; null quand il n'y en a aucun.</summary>
    public string? BankAccountsJson { get; set; }

    /// <summary>Les identifiants des autres organismes, en JSON ; null quand il n'y en a aucun.</summary>
    public string? OtherIdentifiersJson { get; set; }

    public string? Activity { get; set; }
    public string? RcCity { get; set; }
    public string? SignatoryName { get; set; }
    public string? SignatoryTitle { get; set; }
}
