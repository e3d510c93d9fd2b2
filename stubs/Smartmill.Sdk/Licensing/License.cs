// Stand-in de la bibliothèque Standard.Licensing (non servie ici) : seuls les membres que le client lit.
// Le stand-in du SDK ne crée jamais de licence : aucune instance n'existe.

namespace Standard.Licensing;

/// <summary>Une licence signée : titulaire, type, échéance, identifiant.</summary>
public sealed class License
{
    private License(Guid id, LicenseType type, DateTime expiration, Customer? customer)
    {
        Id = id;
        Type = type;
        Expiration = expiration;
        Customer = customer;
    }

    public Guid Id { get; }

    public LicenseType Type { get; }

    public DateTime Expiration { get; }

    public Customer? Customer { get; }
}

/// <summary>Le titulaire de la licence.</summary>
public sealed class Customer
{
    public string? Name { get; init; }

    public string? Email { get; init; }
}

public enum LicenseType
{
    Trial = 1,
    Standard = 2,
}
