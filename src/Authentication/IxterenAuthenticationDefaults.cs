/*
 * Names the scheme used for handler registration, authorization policies and the challenge header,
 * and also holds a token route path.
 */
namespace IXTEREN.ApiCommons.Authentication;

public static class IxterenAuthenticationDefaults
{
    public const string AuthenticationScheme = "Bearer";
    public const string TokenRoute = "/auth/token";
}
