/*
 * Adds a request step that checks the X-Api-Key header against a configured key, optionally only
 * for paths under a given route, and ends the request with a JSON error when the check fails. The
 * step picks the webhook key when the path contains "webhook" in any case, and the general key
 * otherwise. It calls the next step only when HasValidApiKeyHeader returns true. That method
 * writes the 401 or 500 response itself, so callers must stop on false. The static logger is
 * replaced on every request and is the fallback when no logger is passed.
 */
using IXTEREN.ApiCommons.Models.Configuration;
using IXTEREN.ApiCommons.Models.Response;
using IXTEREN.Padrao;
using IXTEREN.Padrao.Exceptions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace IXTEREN.ApiCommons.Middlewares;

public static class ApiKeyMiddleware
{
	private const string C_API_HEADER = "X-Api-Key";

	/// <summary>
	/// Shared across all requests; it stays null until a request passes through
	/// UseApiKeyValidation, and until then `?.` skips logging.
	/// </summary>
	private static ILogger _logger = null!;

	public static void UseApiKeyValidation(this WebApplication app, IApiSettings settings, string apiKeyValidationRoute = "")
	{
		app.Use(async (context, next) =>
		{
			_logger = context.RequestServices.GetRequiredService<ILoggerFactory>().CreateLogger("SwaggerExtensions");

			string path = (context.Request.Path.Value ?? "");

			// An empty route checks every path. With route "/api", "/API/x" is checked and "/apix"
			// is not, because StartsWithSegments matches whole segments and here ignores case.
			if (!string.IsNullOrEmpty(apiKeyValidationRoute))
			{
				if (!context.Request.Path.StartsWithSegments(apiKeyValidationRoute, StringComparison.OrdinalIgnoreCase))
				{
					_logger.LogDebug("Rota {Path} não exige validação de API Key -> Rota {Rota}", path, apiKeyValidationRoute);
					await next(context);
					return;
				}
			}

			// For example, "/api/Webhook/x" is checked against WebhookApiKey.
			var apiKey = path.Contains("webhook", StringComparison.OrdinalIgnoreCase) ? settings.WebhookApiKey : settings.ApiKey;

			if (!await context.HasValidApiKeyHeader(apiKey)) return;

			await next(context);
			return;
		});
	}

	public static async Task<bool> HasValidApiKeyHeader(this HttpContext context, string chaveValida, ILogger? logger = null)
	{
		// A blank configured key turns the check off without reading the header.
		if (string.IsNullOrWhiteSpace(chaveValida))
			return true;

		try
		{
			if (!context.Request.Headers.TryGetValue(C_API_HEADER, out var headerValue))
			{
				throw new UnauthorizedException("Chave API não foi enviada no cabeçalho");
			}

			// Only the first header value is compared, by ordinal and case-sensitive equality.
			var chaveRecebida = headerValue[0] ?? "";

			if (string.IsNullOrWhiteSpace(chaveRecebida))
			{
				throw new UnauthorizedException("Chave API no cabeçalho deve ter conteúdo válido.");
			}

			if (chaveRecebida != chaveValida)
			{
				throw new UnauthorizedException("Chave inválida - {0}", chaveRecebida);
			}

			return true;
		}
		catch (UnauthorizedException ex)
		{
			(logger ?? _logger)?.LogError(ex, "Erro na validação de chave API: {Message}", ex.Message);

			// Returning false after writing tells the caller not to invoke the next step.
			context.Response.StatusCode = StatusCodes.Status401Unauthorized;
			await context.Response.WriteAsJsonAsync(ex.ToOutputErrorApi());

			return false;
		}
		catch (Exception ex)
		{
			(logger ?? _logger)?.LogError(ex, "Erro não esperado : {Message}", ex.Message);

			context.Response.StatusCode = StatusCodes.Status500InternalServerError;

			await context.Response.WriteAsJsonAsync(new IXTEREN.Padrao.Modelos.OutputErrorApi
			{
				Mensagem = "Erro não esperado: " + ex.Message,
				StackTrace = ex.StackTrace,
				TipoExcecao = nameof(Exception),
				Fase = "Validação header"
			});

			return false;
		}
	}
}
