namespace QuadaNex.Infrastructure.Models;

/// <summary>Persistence shape of an employee absence.</summary>
public sealed class AbsenceEntity
{
    /// <summary>Primary key.</summary>
    public Guid Id { get; set; }

    /// <summary>Tenant scope.</summary>
    public Guid CompanyId { get; set; }

    /// <summary>Owning employee.</summary>
    public Guid EmployeeId { get; set; }

    /// <summary>AbsenceType as int.</summary>
    public int Type { get; set; }

    /// <summary>First day of the absence.</summary>
    public DateTime StartDate { get; set; }

    /// <summary>Last day of the absence.</summary>
    public DateTime EndDate { get; set; }

    /// <summary>Half-day part as int.</summary>
    public int HalfDay { get; set; }

    /// <summary>Optional note.</summary>
    public string? Note { get; set; }
}
