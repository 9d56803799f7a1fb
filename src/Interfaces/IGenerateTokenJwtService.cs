using IXTEREN.ApiCommons.Models.Request;
using IXTEREN.ApiCommons.Models.Response;

namespace IXTEREN.ApiCommons.Interfaces;

/// <summary>
/// Contract issuing a JWT for a login and client IP; the result may be null.
/// </summary>
public interface IGenerateTokenJwtService
{
    Task<JwtTokenResponse?> GerarTokenJwt(string audiencia, LoginRequest loginRequest, string ipCliente);
}
