using System.Security.Cryptography;
using QuadaNex.Application.Ports;

namespace QuadaNex.Infrastructure.Security;

/// <summary>
/// Hachage PBKDF2 (SHA-256) salé, stocké sous la forme <c>PBKDF2$itérations$sel$hachage</c>
/// (sel et hachage en base 64).
/// </summary>
public sealed class PasswordHasher : IPasswordHasher
{
    private const string Scheme = "PBKDF2";
    /// <summary>
    /// The iteration count is written into each hash, so changing it affects only new hashes; older
    /// ones still verify with their own stored count.
    /// </summary>
    private const int Iterations = 100_000;
    private const int SaltSize = 16;
    private const int HashSize = 32;

    public string Hash(string password)
    {
        var salt = RandomNumberGenerator.GetBytes(SaltSize);
        var hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, HashSize);
        // With these sizes the result looks like "PBKDF2$100000$" followed by 24 Base64 characters
        // of salt, "$", and 44 Base64 characters of hash.
        return $"{Scheme}${Iterations}${Convert.ToBase64String(salt)}${Convert.ToBase64String(hash)}";
    }

    public bool Verify(string hash, string password)
    {
        var parts = hash.Split('$');
        // A malformed stored value makes Verify return false instead of throwing.
        if (parts.Length != 4 || parts[0] != Scheme || !int.TryParse(parts[1], out var iterations))
            return false;
        try
        {
            var salt = Convert.FromBase64String(parts[2]);
            var expected = Convert.FromBase64String(parts[3]);
            // The output length comes from the stored hash, so a hash of another length still
            // verifies against itself.
            var actual = Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA256, expected.Length);
            // FixedTimeEquals takes the same time wherever the bytes differ, and returns false
            // when the lengths differ.
            return CryptographicOperations.FixedTimeEquals(actual, expected);
        }
        catch (FormatException)
        {
            // A salt or hash that is not valid Base64 counts as a failed match.
            return false;
        }
    }
}
