/*
 * Wraps TokenService validation: the token is checked for the given audience, the error text comes
 * back through erro, and the parsed token is returned.
 */
using IXTEREN.ApiCommons.Interfaces;
using System.IdentityModel.Tokens.Jwt;
using IXTEREN.Padrao.Interfaces;
using IXTEREN.Token.Infraestrutura;

namespace IXTEREN.ApiCommons.Services;

public class ValidateTokenJwtService : IValidateTokenJwtService, ITransient
{
    public JwtSecurityToken ValidarTokenJwt(string audiencia, string token, out string erro)
    {
        TokenService.TryGetValidJwtToken(token, audiencia, out var res, out erro);
        return res;
    }
}
