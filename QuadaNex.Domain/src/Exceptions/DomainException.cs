namespace QuadaNex.Domain.Exceptions;

/// <summary>Raised when a domain invariant is broken.</summary>
public sealed class DomainException : Exception
{
    /// <summary>
    /// The message is what the caller reports, so it is worded for the user.
    /// </summary>
    public DomainException(string message) : base(message)
    {
    }
}
