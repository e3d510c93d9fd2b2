using QuadaNex.Domain.Entities;
using QuadaNex.Domain.Enums;

namespace QuadaNex.Application.Ports;

public interface INumberingPolicyRepository
{
    /// <summary>
    /// Returns null when the id is unknown.
    /// </summary>
    Task<NumberingPolicy?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>La règle de numérotation d'un type de document.</summary>
    Task<NumberingPolicy> GetByDocumentTypeAsync(NumberingType documentType, CancellationToken cancellationToken = default);

    /// <summary>
    /// All numbering rules of the company.
    /// </summary>
    Task<IReadOnlyList<NumberingPolicy>> ListAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates or updates a rule.
    /// </summary>
    Task SaveAsync(NumberingPolicy policy, CancellationToken cancellationToken = default);
}

/// <summary>Hachage des mots de passe d'accès à l'application.</summary>
public interface IPasswordHasher
{
    /// <summary>
    /// Returns a hash to store in place of the password.
    /// </summary>
    string Hash(string password);
    /// <summary>
    /// Note the argument order: the hash comes first, then the password.
    /// </summary>
    bool Verify(string hash, string password);
}
