/*
 * Exception whose message is string.Format(message, args); a placeholder index past the arguments
 * throws FormatException instead.
 */
namespace IXTEREN.ApiCommons.Models.Exception;

public class InternalServerErrorException : System.Exception
{
    public InternalServerErrorException(string message, params object[] args)
        : base(string.Format(message, args))
    {
    }
}
