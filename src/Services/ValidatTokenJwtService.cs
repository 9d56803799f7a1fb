/*
 * Checks a JWT against an expected audience by delegating to TokenService, returning that call's
 * token result and its error text.
 */
using IXTEREN.ApiCommons.Interfaces;
using IXTEREN.Padrao.Interfaces;
using IXTEREN.Token.Infraestrutura;
using System.IdentityModel.Tokens.Jwt;

namespace IXTEREN.ApiCommons.Services;

public class ValidatTokenJwtService : IValidateTokenJwtService, ITransient
{
    public ValidatTokenJwtService()
    {
    }

    public JwtSecurityToken? ValidarTokenJwt(string audiencia, string token, out string erro)
    {
        // Argument order differs from this method's signature: the token goes first and the
        // audience second.
        return TokenService.IsValidToken(token, audiencia, out erro);
    }
}
