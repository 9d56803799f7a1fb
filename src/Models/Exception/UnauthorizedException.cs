/*
 * Exception created without a message, so Message falls back to the runtime's default text.
 */
namespace IXTEREN.ApiCommons.Models.Exception;

public class UnauthorizedException : System.Exception
{
    public UnauthorizedException()
    {
    }
}
