/*
 * Authenticates each request from a Bearer JWT in the Authorization header and builds a principal
 * from the token's claims. The token is checked by the injected validation service against an
 * audience taken from the API namespace. Every failure path records an ErrorResponse in the
 * request's HttpContext.Items through SetError. If a challenge follows in the same request,
 * HandleChallengeAsync writes that stored error as the JSON 401 body, or a generic one when none
 * was stored. A forbidden result always writes a fixed JSON 403.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Text.Json;
using IXTEREN.ApiCommons.Helpers;
using IXTEREN.ApiCommons.Interfaces;
using IXTEREN.ApiCommons.Models.Response;
using IXTEREN.Util.Tipos;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;

namespace IXTEREN.ApiCommons.Authentication;

public sealed class IxterenAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    /// <summary>
    /// Per-request Items key shared by SetError, which writes the error, and HandleChallengeAsync,
    /// which reads it.
    /// </summary>
    private const string AuthErrorKey = "__ApiCommonsAuthError";

    private readonly IValidateTokenJwtService _tokenService;
    private readonly ILogger<IxterenAuthenticationHandler> _logger;

    public IxterenAuthenticationHandler(
        IOptionsMonitor<AuthenticationSchemeOptions> options,
        ILoggerFactory loggerFactory,
        UrlEncoder encoder,
        IValidateTokenJwtService tokenService,
        ILogger<IxterenAuthenticationHandler> logger)
        : base(options, loggerFactory, encoder)
    {
        _tokenService = tokenService;
        _logger = logger;
    }

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        if (!Request.Headers.TryGetValue(HeaderNames.Authorization, out var authHeader))
        {
            SetError(AuthErrorType.MissingAuthorization);
            // NoResult rather than Fail treats a missing header as anonymous, so endpoints that
            // allow anonymous access still run. The stored error shows only if a challenge
            // follows.
            return Task.FromResult(AuthenticateResult.NoResult());
        }

        var authValue = authHeader.ToString();
        // The prefix check ignores case and needs the space. For example, "bearer abc" passes,
        // while "Bearer" alone and "Basic abc" fail.
        if (string.IsNullOrWhiteSpace(authValue) ||
            !authValue.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            SetError(AuthErrorType.InvalidAuthorization);
            return Task.FromResult(AuthenticateResult.Fail("Cabecalho Authorization invalido."));
        }

        // Slices off the 7-character prefix and trims the rest, so "Bearer   abc  " yields "abc".
        var token = authValue["Bearer ".Length..].Trim();
        if (string.IsNullOrWhiteSpace(token))
        {
            SetError(AuthErrorType.InvalidAuthorization);
            return Task.FromResult(AuthenticateResult.Fail("Token nao informado."));
        }

        var audiencia = ConfigurationHelper.GetApiNamespace() ?? "UnknownAudience";
        var parsedToken = _tokenService.ValidarTokenJwt(audiencia, token, out var erroToken);
        // Either a null token or a non-blank error counts as failure, so a token returned together
        // with an error message is still rejected.
        if (parsedToken is null || !string.IsNullOrWhiteSpace(erroToken))
        {
            _logger.LogWarning("Token JWT invalido para rota {Path}. Erro: {Erro}", Request.Path, erroToken);
            SetError(AuthErrorType.InvalidToken, erroToken);
            return Task.FromResult(AuthenticateResult.Fail(erroToken ?? "Token invalido."));
        }

        var claims = parsedToken.Claims?.ToList();
        if (claims is null || claims.Count == 0)
        {
            SetError(AuthErrorType.InvalidClaims);
            return Task.FromResult(AuthenticateResult.Fail("Token sem claims."));
        }

        // Name and Role claim types decide what Identity.Name and IsInRole read. Claims under
        // other types, such as codigo_usuario, are kept but don't fill these.
        var identity = new ClaimsIdentity(
            claims,
            Scheme.Name,
            ClaimTypes.Name,
            ClaimTypes.Role);

        var principal = new ClaimsPrincipal(identity);
        var ticket = new AuthenticationTicket(principal, Scheme.Name);
        return Task.FromResult(AuthenticateResult.Success(ticket));
    }

    protected override async Task HandleChallengeAsync(AuthenticationProperties properties)
    {
        // Once the response has started, its status and headers can no longer change, so the base
        // behaviour is used instead.
        if (Response.HasStarted)
        {
            await base.HandleChallengeAsync(properties);
            return;
        }

        // The generic 401 is used when no handler step stored an error for this request.
        var errorResponse = Context.Items[AuthErrorKey] as ErrorResponse ?? new ErrorResponse
        {
            Status = StatusCodes.Status401Unauthorized,
            Code = "unauthorized",
            Message = "Acesso nao autorizado."
        };

        Response.StatusCode = errorResponse.Status;
        Response.ContentType = "application/json";
        Response.Headers[HeaderNames.WWWAuthenticate] = Scheme.Name;
        await Response.WriteAsync(JsonSerializer.Serialize(errorResponse));
    }

    protected override async Task HandleForbiddenAsync(AuthenticationProperties properties)
    {
        if (Response.HasStarted)
        {
            await base.HandleForbiddenAsync(properties);
            return;
        }

        Response.StatusCode = StatusCodes.Status403Forbidden;
        Response.ContentType = "application/json";
        var errorResponse = new ErrorResponse
        {
            Status = StatusCodes.Status403Forbidden,
            Code = "forbidden",
            Message = "Acesso negado para este recurso."
        };
        await Response.WriteAsync(JsonSerializer.Serialize(errorResponse));
    }

    private void SetError(AuthErrorType errorType, string? detail = null)
    {
        var error = new ErrorResponse
        {
            Status = StatusCodes.Status401Unauthorized,
            Code = errorType.ToDefaultValue(),
            Message = errorType.ToDescription()
        };

        if (!string.IsNullOrWhiteSpace(detail))
        {
            error.Details = [detail];
        }

        Context.Items[AuthErrorKey] = error;
    }
}
