namespace IXTEREN.ApiCommons.Authentication;

/// <summary>
/// Claim type names for the user code and login.
/// </summary>
public static class IxterenClaimTypes
{
    public const string CodigoUsuario = "codigo_usuario";
    public const string LoginUsuario = "login_usuario";
}
