/*
 * Exception whose message is the template formatted with the given arguments by string.Format.
 */
namespace IXTEREN.ApiCommons.Models.Exception;

public class PackageException : System.Exception
{
    public PackageException(string message, params object[] args)
        : base(string.Format(message, args))
    {
    }
}
