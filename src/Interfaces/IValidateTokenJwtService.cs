using System.IdentityModel.Tokens.Jwt;

namespace IXTEREN.ApiCommons.Interfaces;

/// <summary>
/// The handler treats a null token or a non-blank error as failure.
/// </summary>
public interface IValidateTokenJwtService
{
    JwtSecurityToken ValidarTokenJwt(string audiencia, string token, out string? erro);
}
