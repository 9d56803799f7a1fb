using IXTEREN.ApiCommons.Models.Response;
using IXTEREN.Padrao;
using IXTEREN.Padrao.Exceptions;
using IXTEREN.Padrao.Modelos;
using IXTEREN.Padrao.Validators;
using FluentValidation;
using Microsoft.AspNetCore.Http;
using NLog;

namespace IXTEREN.ApiCommons.Middlewares;

/// <summary>
/// Middleware para tratamento global de excessões na aplicação
/// </summary>
/// <remarks>
/// Inicializa uma nova instância do <see cref="ErrorHandlingMiddleware"/>
/// </remarks>
/// <param name="next"></param>
/// <param name="externalConsumer"></param>
public class ErrorHandlingMiddleware(RequestDelegate next, bool externalConsumer = false)
{
	private readonly RequestDelegate _next = next;

	private readonly NLog.ILogger _logger = LogManager.GetCurrentClassLogger();

	/// <summary>
	/// Invoca o próximo middleware ou captura a excessão
	/// </summary>
	/// <param name="context"></param>
	/// <returns></returns>
	public async Task Invoke(HttpContext context)
	{
		try
		{
			await _next.Invoke(context);
		}
		catch (AggregateException ex)
		{
			_logger.Error(ex, "[ErrorHandlingMiddleware] Caught aggregate exception: {ExceptionType}", ex.GetType().Name);


			// An AggregateException's InnerException is its first inner exception, so any others
			// only reach the log above.
			if (ex.InnerException == null)
			{
				// aumenta as infos e detalhes da exception original (AggregateException)
				// sendo ela mais genérica e sem detalhes
				await HandleExceptionAsync(context, ex);
			}
			else
			{
				// Os detalhes do inner geralmente são mais úteis.
				await HandleExceptionAsync(context, ex.InnerException);
			}
		}
		catch (Exception ex)
		{
			_logger.Error(ex, "[ErrorHandlingMiddleware] Caught exception: {ExceptionType}", ex.GetType().Name);

			await HandleExceptionAsync(context, ex);
		}
	}

	/// <summary>
	/// Converte a excessão em JSON de saída padronizado para consumidores da API
	/// </summary>
	/// <param name="context"></param>
	/// <param name="exception"></param>
	/// <returns></returns>
	private Task HandleExceptionAsync(HttpContext context, Exception exception)
	{
		// Status and headers can only be changed before the response has started. If a downstream
		// handler already began writing, these assignments throw.
		context.Response.ContentType = "application/json";

		// Usado principalmente na fase de teste/desenvolvimento para facilitar a localização dos erros
		string mensagemExcecaoInterna = ExceptionHelper.GetInnermostExceptionMessage(exception, out List<Exception>? listaExcecoes);

		// Default body. For BaseIxterenException it is replaced entirely below, so these Detalhes
		// are dropped.
		OutputErrorApi resultado = new()
		{
			Mensagem = mensagemExcecaoInterna,
			StackTrace = exception.StackTrace,
			Detalhes = [],
			TipoExcecao = exception.GetType().Name
		};

		if (listaExcecoes != null)
		{
			resultado.Detalhes ??= [];
			var erro = 0;
			foreach (var exc in listaExcecoes)
			{
				// Two collected exceptions give "Erro 0: ..." and "Erro 1: ...".
				resultado.Detalhes.Add($"Erro {erro++}: {exc.Message}");
			}
		}

		// Verifica fluentValidation
		if (exception is ValidationException validationException)
		{
			context.Response.StatusCode = (int)System.Net.HttpStatusCode.BadRequest;

			resultado.Detalhes ??= [];
			foreach (var err in validationException.Errors)
			{
				// Each line reads "<Severity> : <message>", with the severity passed through
				// CapitalizeFirstLetter.
				resultado.Detalhes.Add(CapitalizeFirstLetter(err.Severity.ToPtBr()) + " : " + err.ErrorMessage);
			}
		}
		else if (exception is BaseIxterenException exc)
		{
			// Status precedence: the partner status code if it is positive, then the code mapped
			// from the exception, then 500.
			if (exc.StatusCodeParceiro != null && exc.StatusCodeParceiro > 0)
			{
				context.Response.StatusCode = exc.StatusCodeParceiro.Value;
			}
			else
			{
				var codigoHttp = (int)ExceptionHelper.GetExceptionCorrespondingStatusCode(exception);
				if (codigoHttp > 0)
				{
					context.Response.StatusCode = codigoHttp;
				}
				else
				{
					context.Response.StatusCode = (int)System.Net.HttpStatusCode.InternalServerError;
				}
			}

			resultado = exc.ToOutputErrorApi();

			// When ApiParceiro is not filled, the exception's Source is used.
			if (string.IsNullOrEmpty(resultado.ApiParceiro))
				resultado.ApiParceiro = exc.Source;
		}
		else
		{
			context.Response.StatusCode = (int)System.Net.HttpStatusCode.InternalServerError;
		}

		var result = string.Empty;

		// External consumers get the ErrorResponse shape, with "desconhecido" and a generic
		// message when those fields are null. Others get OutputErrorApi as is.
		if (externalConsumer)
		{
			var externalResponse = new ErrorResponse
			{
				Status = context.Response.StatusCode,
				Code = resultado.TipoExcecao ?? "desconhecido",
				Message = resultado.Mensagem ?? "Ocorreu um erro inesperado no processamento da requisição.",
				Details = resultado.Detalhes?.ToList() ?? []
			};
			result = System.Text.Json.JsonSerializer.Serialize(externalResponse);
		}
		else
		{
			result = System.Text.Json.JsonSerializer.Serialize(resultado);
		}

		_logger?.Error(exception, "[ErrorHandlingMiddleware] ReturnStatusCode {StatusCode} - ReturnObject: {JsonOutputError}", context.Response.StatusCode, result);

		if (context.Response.StatusCode <= 0)
		{
			context.Response.StatusCode = (int)System.Net.HttpStatusCode.InternalServerError;
		}

		return context.Response.WriteAsync(result);
	}

	/// <summary>
	/// Coloca a primeira letra de uma string em caixa alta
	/// </summary>
	/// <param name="input"></param>
	/// <returns></returns>
	private static string CapitalizeFirstLetter(string input)
	{
		if (string.IsNullOrWhiteSpace(input))
			return input;

		// The rest of the string is lowercased, so "aVISO" becomes "Aviso".
		return char.ToUpper(input[0]) + input[1..].ToLower();
	}
}
