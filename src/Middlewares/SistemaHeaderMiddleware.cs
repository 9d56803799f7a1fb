/*
 * Requires an integer "Sistema" header on each request except "/hc" and paths containing
 * "webhook". The parsed value goes into HttpContext.Items["Sistema"] for later steps. Any other
 * case gets a plain-text 400 and the next step is not called.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;

namespace IXTEREN.ApiCommons.Middlewares;

public class SistemaHeaderMiddleware(RequestDelegate next, ILogger<SistemaHeaderMiddleware> logger)
{
	private readonly RequestDelegate _next = next;
	private readonly ILogger<SistemaHeaderMiddleware> _logger = logger;

	public async Task InvokeAsync(HttpContext context)
	{
		// "/hc" must match exactly and with the same case, while "webhook" is matched in any case.
		var path = context.Request.Path.Value;

		// Ignora endpoints específicos
		if (path == "/hc" || (path?.Contains("webhook", StringComparison.OrdinalIgnoreCase) ?? false))
		{
			await _next(context);
			return;
		}

		// Agora sim, valida o header "Sistema"
		if (context.Request.Headers.TryGetValue("Sistema", out StringValues sistemaValue) &&
			int.TryParse(sistemaValue, out var sistemaInt))
		{
			// Stored boxed, so readers must cast it back to int.
			context.Items["Sistema"] = sistemaInt;
		}
		else
		{
			// An absent header leaves sistemaValue empty, so this logs only present but
			// non-numeric values such as "abc" or a repeated header joined as "1,2".
			if (!string.IsNullOrEmpty(sistemaValue))
			{
				_logger.LogDebug("Valor recebido de header no parâmetro sistema: {0}", sistemaValue.ToArray());
			}

			_logger.LogWarning("Sistema não recebido no header ou com valor inválido.");

			context.Response.StatusCode = StatusCodes.Status400BadRequest;
			await context.Response.WriteAsync("Sistema não recebido no header ou com valor inválido.");
			return;
		}

		await _next(context);
	}


}
