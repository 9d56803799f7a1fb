/*
 * Credentials posted to the token route; both default to empty.
 */
namespace IXTEREN.ApiCommons.Models.Request;

public class LoginRequest
{
    public string Login { get; set; } = string.Empty;
    public string Senha { get; set; } = string.Empty;
}
