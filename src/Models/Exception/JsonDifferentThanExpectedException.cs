/*
 * Marked serializable, only visible inside its assembly, and offering the standard empty,
 * message-only and message-with-cause constructors, each passing straight to System.Exception.
 */
namespace IXTEREN.ApiCommons.Models.Exception;

[Serializable]
internal class JsonDifferentThanExpectedException : System.Exception
{
    public JsonDifferentThanExpectedException()
    {
    }

    public JsonDifferentThanExpectedException(string? message) : base(message)
    {
    }

    /// <summary>
    /// The inner exception keeps the underlying failure reachable through InnerException.
    /// </summary>
    public JsonDifferentThanExpectedException(string? message, System.Exception? innerException) : base(message, innerException)
    {
    }
}
