/*
 * Decides per request whether an API key must be presented before the rest of the pipeline runs.
 * Requests outside the configured route prefix go straight to the next middleware. Inside it, the
 * endpoint's metadata picks between skipping the check (anonymous endpoints) and checking against
 * the webhook key or the general key. When ApiKeyMiddleware.HasValidApiKeyHeader returns false,
 * the next middleware is never called.
 */
using IXTEREN.ApiCommons.Authentication;
using IXTEREN.ApiCommons.Interfaces;
using IXTEREN.ApiCommons.Models.Configuration;
using IXTEREN.ApiCommons.Models.Response;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

namespace IXTEREN.ApiCommons.Middlewares
{
    public sealed class ApiKeyValidationMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly IApiSettings _settings;
        private readonly string _apiKeyValidationRoute;
        private readonly ILogger<ApiKeyValidationMiddleware> _logger;

        public ApiKeyValidationMiddleware(
            RequestDelegate next,
            IApiSettings settings,
            string apiKeyValidationRoute,
            ILogger<ApiKeyValidationMiddleware> logger)
        {
            _next = next;
            _settings = settings;
            _apiKeyValidationRoute = apiKeyValidationRoute;
            _logger = logger;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            // An empty or null prefix turns the filter off, so every request path is checked; with
            // a prefix such as "/api", "/API/orders" matches because the comparison ignores case.
            if (!string.IsNullOrEmpty(_apiKeyValidationRoute) &&
                !context.Request.Path.StartsWithSegments(_apiKeyValidationRoute, StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogDebug(
                    "Rota {Path} não exige validação de API Key. Prefixo configurado: {ApiKeyValidationRoute}",
                    context.Request.Path,
                    _apiKeyValidationRoute);

                await _next(context);
                return;
            }

            // With no matched endpoint, both flags below are false, so the general ApiKey is
            // required.
            var endpoint = context.GetEndpoint();

            var isWebhook = endpoint?.Metadata.GetMetadata<IWebhookMetadata>() != null;
            var hasAllowAnonymous = endpoint?.Metadata.GetMetadata<IAllowAnonymous>() != null;

            // Anonymous endpoints skip the key check, except the token route, which still needs a
            // valid key.
            if (hasAllowAnonymous && !context.Request.Path.Equals(IxterenAuthenticationDefaults.TokenRoute))
            {
                await _next(context);
                return;
            }

            // Webhook endpoints are checked against WebhookApiKey instead of ApiKey.
            var validApiKey = isWebhook ? _settings.WebhookApiKey : _settings.ApiKey;

            if (await ApiKeyMiddleware.HasValidApiKeyHeader(context, validApiKey, _logger))
            {
                await _next(context);
            }
        }
    }
}
