/*
 * Holds one employee's master record within a company. It carries identity and contact fields,
 * several JSON text columns, hire and termination dates, a deletion flag and audit fields. Three
 * child lists hold contracts, salary revisions and family situations, and each of those rows
 * carries an EmployeeId.
 */
namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// Table <c>Employee</c> — employee master data. Addresses, bank accounts and
/// extra identifiers are stored as JSON.
/// </summary>
public sealed class EmployeeEntity
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string? Number { get; set; }
    public string FirstName { get; set; } = null!;
    public string LastName { get; set; } = null!;
    public DateTime? BirthDate { get; set; }
    public int? Sex { get; set; }
    public string? Nationality { get; set; }
    public string? NationalId { get; set; }
    public string? CnssNumber { get; set; }
    public string? PprNumber { get; set; }
    public string? TaxId { get; set; }
    public string? ResidencePermit { get; set; }
    public string? AddressJson { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? Department { get; set; }
    public string? JobTitle { get; set; }
    public string? BankAccountJson { get; set; }
    /// <summary>
    /// New instances start at 1 rather than the int default of 0.
    /// </summary>
    public int PaymentMethod { get; set; } = 1;
    public string? OtherIdentifiersJson { get; set; }
    public string? TagsJson { get; set; }
    public string? CimrJson { get; set; }
    public string? LeaveOpeningJson { get; set; }
    /// <summary>
    /// HireDate is a required value type, while TerminationDate stays null until it is set.
    /// </summary>
    public DateTime HireDate { get; set; }
    public DateTime? TerminationDate { get; set; }
    public int Situation { get; set; }
    /// <summary>
    /// Set when the employee is deleted; the query filter then hides the row.
    /// </summary>
    public bool IsDeleted { get; set; }
    /// <summary>
    /// Raw bytes with no logic here; null on a new instance until something assigns it.
    /// </summary>
    public byte[]? Etag { get; set; }

    /// <summary>
    /// Audit timestamps.
    /// </summary>
    public DateTime CreatedAt { get; set; }

    public DateTime UpdatedAt { get; set; }
    public string? CreatedBy { get; set; }
    public string? UpdatedBy { get; set; }

    /// <summary>
    /// The three child lists start empty on a new instance, so items can be added without a null
    /// check.
    /// </summary>
    public List<ContractEntity> Contracts { get; set; } = [];
    public List<SalaryRevisionEntity> Salaries { get; set; } = [];
    public List<FamilySituationEntity> Families { get; set; } = [];
}
