/*
 * Requires every request except the token-issuing route to carry an "Authorization: Bearer"
 * header, validates that JWT through the injected service against the API's audience, and makes
 * its claims the request's user. InvokeAsync checks, in order, that the header is present, that it
 * has the Bearer prefix, that the token is valid and that it has claims. The first failing check
 * ends the request with a 401 JSON body from WriteErrorResponse, and _next is never called. Only a
 * request that passes every check reaches _next, with context.User already set.
 */
using System.Security.Claims;
using System.Text.Json;
using IXTEREN.ApiCommons.Authentication;
using IXTEREN.ApiCommons.Helpers;
using IXTEREN.ApiCommons.Interfaces;
using IXTEREN.ApiCommons.Models.Response;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace IXTEREN.ApiCommons.Middlewares;
public class JwtBearerAuthHeaderMiddleware
{
    private readonly RequestDelegate _next;
    private readonly IValidateTokenJwtService _tokenJWTService;
    private readonly ILogger<JwtBearerAuthHeaderMiddleware> _logger;
    public const string C_ROTA_AUTH_TOKEN = IxterenAuthenticationDefaults.TokenRoute;
    public JwtBearerAuthHeaderMiddleware(RequestDelegate next, ILogger<JwtBearerAuthHeaderMiddleware> logger, IConfiguration configuration, IValidateTokenJwtService tokenJWTService)
    {
        _next = next;
        _logger = logger;
        _tokenJWTService = tokenJWTService;
    }
    public async Task InvokeAsync(HttpContext context)
    {
        // Path excludes the query string and is lowercased, so "/Auth/Token?x=1" compares as
        // "/auth/token". The match is exact, so a trailing slash makes it differ.
        var caminho = context.Request.Path.ToString().ToLower();
        //Continua de boa se for um caminho de geração de token
        if (caminho.Equals(C_ROTA_AUTH_TOKEN))
        {
            _logger.LogInformation("Caminho de geração de token detectado, pulando validação de token.");
            await _next(context);
            return;
        }
        _logger.LogInformation("Iniciando validação de token JWT.");
        if (context.Request.Headers == null || !context.Request.Headers.ContainsKey("Authorization"))
        {
            _logger.LogWarning("Requisição sem cabeçalho de autorização para rota '{Rota}'", caminho);
            await WriteErrorResponse(context, StatusCodes.Status401Unauthorized, "missing_authorization", "Cabeçalho de autorização ausente.");
            return;
        }
        var authHeader = context.Request.Headers["Authorization"].FirstOrDefault();
        // Only the first Authorization value is read, and the prefix check is case-sensitive, so
        // "bearer abc" is rejected here.
        if (authHeader == null || !authHeader.StartsWith("Bearer "))
        {
            _logger.LogWarning("Requisição com cabeçalho autorização inválido '{Rota}'", caminho);
            await WriteErrorResponse(context, StatusCodes.Status401Unauthorized, "invalid_authorization", "Cabeçalho de autorização inválido.");
            return;
        }
        // For the header "Bearer abc.def", this leaves "abc.def".
        var token = authHeader.Substring("Bearer ".Length);
        // When the API namespace is null, the audience falls back to "UnknownAudience".
        var validToken = _tokenJWTService.ValidarTokenJwt(audiencia: ConfigurationHelper.GetApiNamespace() ?? "UnknownAudience",token: token, out var erroTokenFornecido);
        // A reported error rejects the token even if a principal was returned, and that error text
        // goes into the response details.
        if (!string.IsNullOrEmpty(erroTokenFornecido) || validToken == null)
        {
            _logger.LogWarning("Token JWT inválido para rota {Rota}: {Erro}", caminho, erroTokenFornecido);
            await WriteErrorResponse(context, StatusCodes.Status401Unauthorized, "invalid_token", "Token inválido.", new() { erroTokenFornecido });
            return;
        }
        List<Claim>? claims = validToken?.Claims.ToList();
        if (claims == null || claims.Count == 0)
        {
            _logger.LogWarning("Token JWT sem claims para rota {Rota}", caminho);
            await WriteErrorResponse(context, StatusCodes.Status401Unauthorized, "invalid_claims", "Token inválido, favor entrar em contato com a LanlaLor.");
            return;
        }
        // The identity carries the "Bearer" authentication type, so IsAuthenticated is true for the
        // validated caller.
        var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, IxterenAuthenticationDefaults.AuthenticationScheme));
        // This is set before calling _next so that later middleware and endpoints see the caller's
        // claims.
        context.User = principal;
        await _next(context);
    }
    private async Task WriteErrorResponse(HttpContext context, int statusCode, string code, string message, List<string>? detail = null)
    {
        // Status and content type are set before the body is written, because writing the body
        // starts the response.
        context.Response.StatusCode = statusCode;
        context.Response.ContentType = "application/json";
        var response = new ErrorResponse
        {
            Status = statusCode,
            Code = code,
            Message = message,
            Details = detail ?? new List<string>()
        };
        var json = System.Text.Json.JsonSerializer.Serialize(response);
        await context.Response.WriteAsync(json);
    }
}
