namespace IXTEREN.ApiCommons.Models.Response;

/// <summary>
/// Issued token and its lifetime in seconds.
/// </summary>
public class JwtTokenResponse
{
    public string AccessToken { get; set; } = string.Empty;
    public int ExpiresIn { get; set; }
}
