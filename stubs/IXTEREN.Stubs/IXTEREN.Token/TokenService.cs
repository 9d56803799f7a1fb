// Stand-in for the IXTEREN.Token package (not served by any registry): HS256 tokens whose key comes from the
// IXTEREN_TOKEN_KEY environment variable (at least 32 characters), else a random key made once per process.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;

namespace IXTEREN.Token.Infraestrutura;

public static class TokenService
{
    public const string VariavelChave = "IXTEREN_TOKEN_KEY";

    private static readonly SymmetricSecurityKey _chave = new(
        Environment.GetEnvironmentVariable(VariavelChave) is { Length: > 0 } chave
            ? Encoding.UTF8.GetBytes(chave)
            : RandomNumberGenerator.GetBytes(32));

    /// <summary>
    /// Token assinado para a audiência, com sub igual ao login e as claims dadas.
    /// </summary>
    public static string GenerateJwtToken(string audience, DateTime expires, string login, IEnumerable<Claim> claims)
    {
        var token = new JwtSecurityToken(
            audience: audience,
            claims: claims.Prepend(new Claim(JwtRegisteredClaimNames.Sub, login)),
            notBefore: DateTime.UtcNow,
            expires: expires,
            signingCredentials: new SigningCredentials(_chave, SecurityAlgorithms.HmacSha256));
        return new JwtSecurityTokenHandler().WriteToken(token);
    }

    /// <summary>
    /// Valida assinatura, audiência e validade; em falha o token é nulo e erro traz o motivo.
    /// </summary>
    public static bool TryGetValidJwtToken(string token, string audience, out JwtSecurityToken jwtToken, out string erro)
    {
        try
        {
            new JwtSecurityTokenHandler().ValidateToken(token, new TokenValidationParameters
            {
                ValidateIssuer = false,
                ValidAudience = audience,
                IssuerSigningKey = _chave,
                ValidateLifetime = true,
                ClockSkew = TimeSpan.Zero
            }, out var validado);
            jwtToken = (JwtSecurityToken)validado;
            erro = string.Empty;
            return true;
        }
        catch (Exception ex) when (ex is ArgumentException or SecurityTokenException)
        {
            jwtToken = null!;
            erro = ex.Message;
            return false;
        }
    }

    public static JwtSecurityToken? IsValidToken(string token, string audience, out string erro) =>
        TryGetValidJwtToken(token, audience, out var jwtToken, out erro) ? jwtToken : null;
}
