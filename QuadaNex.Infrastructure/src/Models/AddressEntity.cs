namespace QuadaNex.Infrastructure.Models;

/// <summary>
/// EF Core persistence shape of an address book entry. <c>QuadaNex.Infrastructure.Mapping.EntityMappers</c> bridges
/// this to the domain <c>Address</c> entity.
/// </summary>
public class AddressEntity
{
    /// <summary>Primary key.</summary>
    public Guid Id { get; set; }

    /// <summary>Label.</summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>Line 1.</summary>
    public string Line1 { get; set; } = string.Empty;

    /// <summary>Optional line 2; null when unused.</summary>
    public string? Line2 { get; set; }

    /// <summary>City.</summary>
    public string City { get; set; } = string.Empty;

    /// <summary>Optional ZIP code; null when unused.</summary>
    public string? ZipCode { get; set; }

    /// <summary>Optional municipality link; null when not set.</summary>
    public Guid? MunicipalityId { get; set; }

    /// <summary>Country.</summary>
    public string Country { get; set; } = string.Empty;

    /// <summary>Type bridged from the QuadaNex.Domain.Enums.AddressType enum.</summary>
    public int Type { get; set; }
}
