namespace IXTEREN.ApiCommons.Models.Response;

/// <summary>
/// Error body for external consumers: HTTP status, machine-readable code, message and optional details.
/// </summary>
public class ErrorResponse
{
    public int Status { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public List<string>? Details { get; set; }
}
