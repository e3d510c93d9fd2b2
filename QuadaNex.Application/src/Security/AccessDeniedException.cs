/*
 * Exception for a refused operation, with a French default message.
 */
namespace QuadaNex.Application.Security;

public sealed class AccessDeniedException : Exception
{
    public AccessDeniedException(string message = "Vous n'avez pas les droits nécessaires.") : base(message)
    {
    }
}
