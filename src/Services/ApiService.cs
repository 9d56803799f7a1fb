/*
 * Sends JSON, form-encoded or binary HTTP requests (GET, POST, PUT, PATCH, DELETE) through an
 * injected HttpClient and returns the raw body with its status code, or a deserialized object.
 * Typed overloads delegate to one string-returning method per verb, then map empty bodies, 401
 * responses and JSON that cannot be parsed to defaults or exceptions. Before each send, the
 * request body is written through IGravaLog; after each send, the response body is written the
 * same way. When a caller context was registered with AddLogApiContext, both records go through
 * the context-based IGravaLog methods instead of the id-linked Gravar calls. The _context field
 * carries that context from the request step to the response step, and Dispose clears the
 * registered context.
 */
using IXTEREN.ApiCommons.Helpers;
using IXTEREN.ApiCommons.Models;
using IXTEREN.Padrao.Exceptions;
using IXTEREN.Padrao.Tipos;
using IXTEREN.Padrao.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using OneOf;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ServicePointManager = System.Net.ServicePointManager;
using IXTEREN.Padrao.Modelos;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using FluentValidation;
using JsonDifferentThanExpectedException = IXTEREN.ApiCommons.Models.Exception.JsonDifferentThanExpectedException;

namespace IXTEREN.ApiCommons.Services
{
    /// <summary>
    /// Concurrent calls on one instance share _context, because it is written while logging the
    /// request and read while logging the response.
    /// </summary>
    public class ApiService : IApiService, IScoped, IDisposable
    {
        /// <summary>
        /// Injected and never disposed here; Dispose only clears the request context.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly ILogger<ApiService> _logger;
        private readonly IGravaLog _gravaLog;
        /// <summary>
        /// Filled by TryLogRequisicaoWithContext on each request and read later by
        /// TryLogRespostaWithContext, so response logging relies on request logging having run
        /// first on this instance.
        /// </summary>
        private RequestContext _context;
        /// <summary>
        /// The same Info level is passed to IGravaLog.Gravar for both request and response records.
        /// </summary>
        private readonly NLog.LogLevel _iLevelRequestResponse = NLog.LogLevel.Info;
        public ApiService(HttpClient httpClient, ILogger<ApiService> logger, IServiceProvider serviceProvider)
        {
            _httpClient = httpClient;
            _logger = logger;

            // The log writer is resolved as a keyed service, using the system returned by
            // ISistemaAcessor as the key, so each system can have its own IGravaLog registration.
            var sistemaAcessor = serviceProvider.GetService<ISistemaAcessor>();
            if (sistemaAcessor != null)
            {
                _gravaLog = serviceProvider.GetKeyedService<IGravaLog>(sistemaAcessor.GetSistemaRequest());
            }

            // Covers both a missing accessor and a missing keyed registration by falling back to
            // the unkeyed IGravaLog; if that is also absent, _gravaLog stays null and every log
            // step only emits a warning.
            if (_gravaLog == null)
            {
                _gravaLog = serviceProvider.GetService<IGravaLog>();
            }
        }

        /// <summary>
        /// Stores caller info and proposal number in ApiRequestContextService; while that context
        /// has a non-blank CallerInfo, request and response logs go through the context-based
        /// IGravaLog methods. Returns this so a verb call can be chained.
        /// </summary>
        public IApiService AddLogApiContext(string callerInfo, int? numeroProposta)
        {
            ApiRequestContextService.Set(callerInfo, numeroProposta);
            return this;
        }

        #region PATCH

        /// <summary>
        /// Does not check the status code: any non-blank body is deserialized as TResponse, so a
        /// callers must inspect the returned status to tell an error payload from a success.
        /// </summary>
        public async Task<(TResponse, HttpStatusCode)> PatchAsync<TRequest, TResponse>(string pURL, TRequest pClasseJSON, Dictionary<string, string> pHeader = null, string pMediaType = "application/json", int pNumeroProposta = 0)
        {

            var (stringResponse, statusCode) = await PatchAsync(
                pNumeroProposta,
                pURL,
                pHeader,
                pClasseJSON,
                pMediaType);

            // A blank body (for example a 204) yields default(TResponse) together with the real
            // status, without attempting deserialization.
            if (string.IsNullOrWhiteSpace(stringResponse))
                return (default, statusCode);

            try
            {
                return (JsonConvert.DeserializeObject<TResponse>(stringResponse), statusCode);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Ocorreu um erro ao deserializar resposta, favor verificar logs API");
                // The exception carries the status and raw body through AddRespostaParceiro, so
                // the partner's actual reply is available to whoever catches it.
                throw new JsonDifferentThanExpectedException("Ocorreu um erro ao deserializar resposta, favor verificar logs API", ex).AddRespostaParceiro(statusCode, stringResponse);
            }
        }

        /// <summary>
        /// Serializes the body, copies headers, logs the request, sends it, logs the response, and
        /// returns the body text with the status; non-success statuses are returned, not thrown.
        /// </summary>
        public async Task<(string, HttpStatusCode)> PatchAsync(int pNumeroProposta, string pURL, Dictionary<string, string> pHeader, object pClasseJSON, string pMediaType)
        {
            var responseFromServer = string.Empty;
            HttpStatusCode httpStatusCode;
            try
            {
                // Both certificate helpers act only when the URL contains "https", and they set
                // process-wide ServicePointManager state rather than anything on this HttpClient.
                SetupCertificateValidationProtocol(pURL);
                HTTPSCertificateValidation(pURL);
                // Serializa o objeto para JSON
                var jsonBody = pClasseJSON != null
                    ? JsonConvert.SerializeObject(pClasseJSON, Formatting.None, new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    })
                    : string.Empty;
                // Null properties are omitted by NullValueHandling.Ignore; a null object produces
                // an empty body that still carries the given media type as Content-Type.
                var content = new StringContent(jsonBody, Encoding.UTF8, pMediaType);

                // O método HTTP PATCH correto é HttpMethod.Patch
                using var request = new HttpRequestMessage(HttpMethod.Patch, pURL)
                {
                    Content = content
                };
                // TryAddWithoutValidation's result is ignored, so a header this collection refuses
                // is silently dropped instead of failing the call.
                if (pHeader != null && pHeader.Count > 0)
                {
                    foreach (var item in pHeader)
                    {
                        request.Headers.TryAddWithoutValidation(item.Key, item.Value);
                    }
                }

                // Must run before SendAsync: it also refreshes _context, which the response
                // logging below reads.
                var idRequisicao = GerarIdRequisicao(request, jsonBody, pNumeroProposta, MetodosAPI.PATCH);

                // Emits the request as a curl command through the logger, after all headers and
                // content are attached.
                request.LogToCurl(_logger);

                using (HttpResponseMessage response = await _httpClient.SendAsync(request))
                {
                    httpStatusCode = response.StatusCode;
                    responseFromServer = await response.Content.ReadAsStringAsync();
                    _logger.LogDebug("[APILanlaLor|PATCH|NOTOK] StatusCode {0} - ResponseFromServer - {1} ", httpStatusCode, responseFromServer);

                    // Receives the id from GerarIdRequisicao (null when context logging or a
                    // logging failure occurred) so the response record can be linked to the
                    // request record.
                    GravarLogResposta(idRequisicao, pURL, httpStatusCode, responseFromServer, pNumeroProposta, MetodosAPI.PATCH);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An error occurred in PATCH method");
                // Rethrown unchanged, after logging, so callers see the original transport
                // exception type.
                throw;
            }

            return (responseFromServer, httpStatusCode);
        }

        #endregion

        #region GET

        /// <summary>
        /// With pThrowIfNotSucessOrNullResponse false, any status is returned as-is; with it true,
        /// an empty body or a non-success status raises a ValidationException after the response
        /// has already been logged.
        /// </summary>
        public async Task<(string, HttpStatusCode)> GetAsync(string pUrl, Dictionary<string, string> pHeader = null, bool pThrowIfNotSucessOrNullResponse = false, int pNumeroProposta = 0)
        {
            var responseFromServer = string.Empty;
            HttpStatusCode httpStatusCode;
            try
            {
                SetupCertificateValidationProtocol(pUrl);
                HTTPSCertificateValidation(pUrl);

                using var request = new HttpRequestMessage(HttpMethod.Get, pUrl);
                request.TryAddHeaders(pHeader);

                var idRequisicao = GerarIdRequisicao(request, "", pNumeroProposta, MetodosAPI.GET);

                using (HttpResponseMessage response = await _httpClient.SendAsync(request))
                {
                    responseFromServer = await response.Content.ReadAsStringAsync();
                    httpStatusCode = response.StatusCode;
                    _logger.LogDebug("[APILanlaLor|GET] StatusCode {0} - ResponseFromServer - {1}", httpStatusCode, responseFromServer);

                    GravarLogResposta(idRequisicao, pUrl, httpStatusCode, responseFromServer, pNumeroProposta, MetodosAPI.GET);

                    // The check sits inside the using block, so the response is still available
                    // for the message, and it runs only after the response log is written.
                    if (pThrowIfNotSucessOrNullResponse)
                    {
                        // Only null or "" count as empty here; a whitespace-only body with a
                        // success status passes.
                        if (string.IsNullOrEmpty(responseFromServer) || !response.StatusCode.IsSucess())
                        {
                            throw new ValidationException($"Resposta sem sucesso ou vazia: StatusCode - {(int)httpStatusCode} - URL {pUrl} - Resposta {responseFromServer}");
                        }
                    }
                }
            }
            catch (ValidationException)
            {
                // Rethrown through its own catch so the validation failure is not also logged as
                // an unexpected error by the general handler below.
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An error occurred in GetAsync method");
                throw;
            }

            return (responseFromServer, httpStatusCode);
        }

        /// <summary>
        /// Blank bodies give default; non-success statuses are logged at debug level but the body
        /// is still deserialized as TResponse, so error payloads that fit the type come back as
        /// values.
        /// </summary>
        public async Task<(TResponse, HttpStatusCode)> GetAsync<TResponse>(string pUrl, Dictionary<string, string> pHeader = null, bool pThrowIfNotSucessOrNullResponse = false, int pNumeroProposta = 0)
        {
            var (stringResponse, statusCode) = await GetAsync(pUrl, pHeader, pThrowIfNotSucessOrNullResponse, pNumeroProposta);

            if (string.IsNullOrWhiteSpace(stringResponse))
                return (default, statusCode);

            if (statusCode.IsntSucess())
                _logger.LogDebug("[APIBKS] GetAsync URL - {0} - RESPONSE STATUS CODE - {1} - RESPONSE {2}", pUrl, statusCode, stringResponse);

            try
            {
                return (JsonConvert.DeserializeObject<TResponse>(stringResponse), statusCode);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "API retornou status sucesso, mas objeto recebido é diferente do esperado.");
                throw new JsonDifferentThanExpectedException(
                    "API retornou status sucesso, mas objeto recebido é diferente do esperado", ex).AddRespostaParceiro(statusCode, stringResponse);
            }
        }

        #endregion

        #region POST

        /// <summary>
        /// Forwards pData as the untyped body to PostAsync&lt;TResponse&gt;, which applies the 401
        /// and deserialization rules.
        /// </summary>
        public async Task<(TResponse, HttpStatusCode)> PostAsync<TRequest, TResponse>(string pUrl, TRequest pData, Dictionary<string, string> pHeader = null, string pMediaType = "application/json", int pNumeroProposta = 0)
        {
            return await PostAsync<TResponse>(
                pUrl,
                pHeader,
                pMediaType,
                pNumeroProposta,
                pData);
        }


        /// <summary>
        /// Fixed defaults: proposal 0, no headers, JSON media type.
        /// </summary>
        public async Task<(string, HttpStatusCode)> PostAsync(string pUrl, object pClasseJSON)
        {

            return await PostAsync(0,
                pUrl,
                null,
                pClasseJSON,
                "application/json");
        }

        /// <summary>
        /// Same defaults as the overload above, with caller-supplied headers.
        /// </summary>
        public async Task<(string, HttpStatusCode)> PostAsync<TRequest>(string pUrl, TRequest pData, Dictionary<string, string> pHeader)
        {
            return await PostAsync(0,
                pUrl,
                pHeader,
                pData,
                "application/json");
        }


        /// <summary>
        /// Sends no object, so the body is empty but still labelled with pMediaType.
        /// </summary>
        public async Task<(string, HttpStatusCode)> PostAsync(string pUrl, Dictionary<string, string> pHeader = null, string pMediaType = "application/json", int pNumeroProposta = 0)
        {
            return await PostAsync(pNumeroProposta,
                pUrl,
                pHeader,
                null,
                pMediaType);
        }

        /// <summary>
        /// Splits the result into TResponse on success or ApiErrorResponse&lt;TError&gt; on
        /// failure. Order matters: the blank-body check runs before the 401 check, so an empty 401
        /// or an empty 204 both come back as an ApiErrorResponse holding only the status.
        /// </summary>
        public async Task<OneOf<TResponse, ApiErrorResponse<TError>>> PostAsync<TRequest, TResponse, TError>(string pUrl, TRequest pClasseJSON, Dictionary<string, string> pHeader = null, int pNumeroProposta = 0, string pMediaType = "application/json") where TError : class
        {
            var (stringResponse, statusCode) = await PostAsync(pNumeroProposta,
                pUrl,
                pHeader,
                pClasseJSON,
                pMediaType);

            if (string.IsNullOrWhiteSpace(stringResponse))
                return new ApiErrorResponse<TError>()
                {
                    StatusCode = statusCode,
                };

            // A 401 with a body is turned into UnauthorizedException instead of an error result.
            if (statusCode == HttpStatusCode.Unauthorized)
                throw new UnauthorizedException($"Acesso não autorizado a API: {pUrl}");

            if (statusCode.IsntSucess())
            {
                _logger.LogDebug("[APIBKS] ExecutarMethodPOST URL - {0} - RESPONSE STATUS CODE - {1} - RESPONSE {2}", pUrl, statusCode, stringResponse);
                try
                {
                    // If the error body fits TError, Data holds it; the raw text is kept in
                    // Response in both this branch and the fallback.
                    return new ApiErrorResponse<TError>()
                    {
                        StatusCode = statusCode,
                        Data = !string.IsNullOrEmpty(stringResponse) ? JsonConvert.DeserializeObject<TError>(stringResponse) : default,
                        Response = stringResponse
                    };
                }
                catch (Exception ex)
                {
                    // Unparseable error bodies are not fatal: the result still carries the status
                    // and raw text, only Data is left unset.
                    _logger.LogWarning(ex, "Não foi possível deserializar a resposta de erro no formato esperado");

                    return new ApiErrorResponse<TError>()
                    {
                        StatusCode = statusCode,
                        Response = stringResponse
                    };
                }
            }

            try
            {
                // Implicit conversion to the OneOf success case; a parse failure throws without
                // attaching the raw body, unlike the PATCH and GET variants.
                return JsonConvert.DeserializeObject<TResponse>(stringResponse);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "API retornou status sucesso, mas objeto recebido é diferente do esperado.");
                throw new JsonDifferentThanExpectedException("API retornou status sucesso, mas objeto recebido é diferente do esperado", ex);
            }

        }

        /// <inheritdoc />
        public async Task<(TResponse, HttpStatusCode)> PostAsync<TResponse>(string pUrl, Dictionary<string, string> pHeader = null, string pMediaType = "application/json", int pNumeroProposta = 0, object pClasseJSON = null)
        {
            // Returns default for blank bodies, throws UnauthorizedException on a 401 with a body,
            // and otherwise deserializes any other status, success or not, as TResponse.
            var (stringResponse, statusCode) = await PostAsync(pNumeroProposta,
                pUrl,
                pHeader,
                pClasseJSON,
                pMediaType);

            if (string.IsNullOrWhiteSpace(stringResponse))
                return (default, statusCode);

            if (statusCode.IsntSucess())
                _logger.LogDebug("[APIBKS] ExecutarMethodPOST URL - {0} - RESPONSE STATUS CODE - {1} - RESPONSE {2}", pUrl, statusCode, stringResponse);

            if (statusCode == HttpStatusCode.Unauthorized)
                throw new UnauthorizedException($"Acesso não autorizado a API: {pUrl}");

            try
            {
                return (JsonConvert.DeserializeObject<TResponse>(stringResponse), statusCode);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "API retornou status sucesso, mas objeto recebido é diferente do esperado.");
                throw new JsonDifferentThanExpectedException(
                    "API retornou status sucesso, mas objeto recebido é diferente do esperado", ex);
            }
        }

        /// <summary>
        /// Realiza um POST em dada URL Externa.
        /// </summary>
        /// <param name="pUrl">URL a qual será feito o POST.</param>
        /// <param name="pClasseJSON">Objeto no qual será serializado para ser enviado no POST.</param>
        /// <returns>Objeto de Retorno e o HttpResponse code.</returns>
        public async Task<(string, HttpStatusCode)> PostAsync(int pNumeroProposta, string pUrl, Dictionary<string, string> pHeader, object pClasseJSON, string pMediaType = "application/json")
        {
            // Shared POST implementation used by every POST overload; it picks form encoding or
            // JSON from pMediaType, adds a fixed User-Agent after the caller's headers, logs the
            // request and the response, and returns the body and status without throwing on error
            // statuses.
            var responseFromServer = string.Empty;
            HttpStatusCode statusCode;

            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, pUrl);

                SetupCertificateValidationProtocol(pUrl);
                HTTPSCertificateValidation(pUrl);

                request.TryAddHeaders(pHeader);

                // Adiciona User-Agent para representar a integração
                request.Headers.UserAgent.ParseAdd("LanlaLor/1.0");

                int? idRequisicao;
                // Requires the media type to be exactly this value, ignoring case; a value with
                // parameters such as a charset does not match and falls through to JSON
                // serialization.
                if (pMediaType.Equals("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                {
                    var formData = new List<string>();

                    if (pClasseJSON != null)
                    {
                        // Only top-level properties become fields; nested objects and arrays are
                        // written as their JSON text. Example: an object with Nome "a b" and Id 5
                        // becomes "Nome=a%20b&Id=5".
                        JObject json = JObject.FromObject(pClasseJSON);

                        foreach (var prop in json.Properties())
                        {
                            formData.Add($"{Uri.EscapeDataString(prop.Name)}={Uri.EscapeDataString(prop.Value.ToString())}");
                        }
                    }

                    var content = new StringContent(string.Join("&", formData), Encoding.UTF8, pMediaType);
                    request.Content = content;

                    // Logs the encoded form string read back from the content, not the original
                    // object.
                    idRequisicao = GerarIdRequisicao(request, await content.ReadAsStringAsync(), pNumeroProposta, MetodosAPI.POST);
                }
                else
                {
                    // Same serialization rule as PATCH and PUT: null properties are dropped, and a
                    // null object gives an empty body.
                    var jsonContent = pClasseJSON != null
                        ? JsonConvert.SerializeObject(pClasseJSON, Formatting.None, new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore
                        })
                        : string.Empty;


                    var content = new StringContent(jsonContent, Encoding.UTF8, pMediaType);
                    request.Content = content;

                    idRequisicao = GerarIdRequisicao(request, jsonContent, pNumeroProposta, MetodosAPI.POST);
                }

                // Logs the finished request as curl before sending; any exception, whether from
                // here, from serialization or from the send, reaches the catch below and is
                // rethrown.
                request.LogToCurl(_logger);

                using (HttpResponseMessage response = await _httpClient.SendAsync(request))
                {
                    statusCode = response.StatusCode;
                    responseFromServer = await response.Content.ReadAsStringAsync();
                    _logger.LogDebug("[APILanlaLor|POST|Response] StatusCode {0} - Response: {1}", statusCode, responseFromServer);

                    // The id from the request step links the response record; when a context is
                    // active the context path writes the response instead.
                    GravarLogResposta(idRequisicao, pUrl, statusCode, responseFromServer, pNumeroProposta, MetodosAPI.POST);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An error occurred in PostAsync");
                throw;
            }

            return (responseFromServer, statusCode);
        }

        #endregion

        #region PUT

        /// <summary>
        /// Realiza um Put em dada URL Externa.
        /// </summary>
        /// <param name="pURL">URL a qual será feito o PUT.</param>
        /// <param name="pHeader">Headers necessários para a url.</param>
        /// <param name="pNomeArquivo">Nome do arquivo a ser enviado.</param>
        /// <param name="pFileContent">Content (Bytes) do arquivo a ser enviado.</param>
        /// <returns>Objeto de Retorno e o HttpResponse code.</returns>
        public async Task<string> PutAsyncOctetStream(string pURL, Dictionary<string, string> pHeader, string pNomeArquivo, byte[] pFileContent)
        {
            // Drops the status code and returns only the response body.
            return (await PutAsyncOctetStreamAsync(pURL, pHeader, pNomeArquivo, pFileContent)).Item1;
        }

        /// <summary>
        /// Unlike the other verbs, there is no try/catch here, so send or read failures propagate
        /// without an error log entry.
        /// </summary>
        public async Task<(string, HttpStatusCode)> PutAsyncOctetStreamAsync(string pURL, Dictionary<string, string> pHeader, string pNomeArquivo, byte[] pFileContent, int pNumeroProposta = 0)
        {
            var retorno = string.Empty;
            HttpStatusCode httpStatusCode;
            using var request = new HttpRequestMessage(HttpMethod.Put, pURL);

            SetupCertificateValidationProtocol(pURL);
            HTTPSCertificateValidation(pURL);
            request.TryAddHeaders(pHeader);

            // Sends the raw bytes with an octet-stream type and an inline Content-Disposition
            // carrying the file name; a null array makes the ByteArrayContent constructor throw
            // before anything is sent.
            request.Content = new ByteArrayContent(pFileContent);
            request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            request.Content.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("inline")
            {
                FileName = pNomeArquivo,
            };

            // The logged "body" is the content object's ToString(), which gives its type name, so
            // the file bytes are not written to the request log.
            var idRequisicao = GerarIdRequisicao(request, request.Content?.ToString() ?? "", pNumeroProposta, MetodosAPI.PUT);

            using HttpResponseMessage response = await _httpClient.SendAsync(request);
            retorno = await response.Content.ReadAsStringAsync();
            httpStatusCode = response.StatusCode;

            _logger.LogDebug("[APILanlaLor|PUT|Response] StatusCode {0} - Response: {1}", httpStatusCode, retorno);

            GravarLogResposta(idRequisicao, pURL, httpStatusCode, retorno, pNumeroProposta, MetodosAPI.PUT);

            return (retorno, httpStatusCode);
        }

        /// <summary>
        /// Builds JSON content before the request and, like the PATCH method, applies caller
        /// headers with TryAddWithoutValidation; returns the body and status without throwing on
        /// error statuses.
        /// </summary>
        public async Task<(string, HttpStatusCode)> PutAsync(int pNumeroProposta, string pURL, Dictionary<string, string> pHeader, object pClasseJSON, string pMediaType)
        {
            var responseFromServer = string.Empty;
            HttpStatusCode httpStatusCode;
            try
            {
                var content = new StringContent(pClasseJSON != null ? JsonConvert.SerializeObject(pClasseJSON, Formatting.None, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                }) : string.Empty, Encoding.UTF8, pMediaType);

                using var request = new HttpRequestMessage(HttpMethod.Put, pURL)
                {
                    Content = content
                };

                SetupCertificateValidationProtocol(pURL);
                HTTPSCertificateValidation(pURL);
                if (pHeader != null && pHeader.Count > 0)
                {
                    foreach (var item in pHeader)
                    {
                        request.Headers.TryAddWithoutValidation(item.Key, item.Value);
                    }
                }

                // Reads the serialized text back from the content so the logged body matches
                // exactly what is sent.
                var idRequisicao = GerarIdRequisicao(request, await content.ReadAsStringAsync(), pNumeroProposta, MetodosAPI.PUT);

                using (HttpResponseMessage response = await _httpClient.SendAsync(request))
                {
                    httpStatusCode = response.StatusCode;
                    responseFromServer = await response.Content.ReadAsStringAsync();
                    _logger.LogDebug("[APILanlaLor|PUT|Response] StatusCode {0} - Response: {1}", httpStatusCode, responseFromServer);

                    GravarLogResposta(idRequisicao, pURL, httpStatusCode, responseFromServer, pNumeroProposta, MetodosAPI.PUT);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An error occurred in PUT method");
                throw;
            }

            return (responseFromServer, httpStatusCode);
        }

        #endregion

        #region DELETE

        /// <summary>
        /// Blank bodies give default; non-success is only logged at debug level, and any other body
        /// is deserialized as TResponse, with parse errors wrapped without the raw text.
        /// </summary>
        public async Task<(TResponse, HttpStatusCode)> DeleteAsync<TResponse>(string pUrl, Dictionary<string, string> pHeader, int pNumeroProposta = 0)
        {
            var (stringResponse, statusCode) = await DeleteAsync(
                pUrl,
                pHeader,
                pNumeroProposta);

            if (string.IsNullOrWhiteSpace(stringResponse))
                return (default, statusCode);

            if (statusCode.IsntSucess())
                _logger.LogDebug("[APIBKS] ExecutarMethodDelete URL - {0} - RESPONSE STATUS CODE - {1} - RESPONSE {2}", pUrl, statusCode, stringResponse);

            try
            {
                return (JsonConvert.DeserializeObject<TResponse>(stringResponse), statusCode);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "API retornou status sucesso, mas objeto recebido é diferente do esperado.");
                throw new JsonDifferentThanExpectedException(
                    "API retornou status sucesso, mas objeto recebido é diferente do esperado", ex);
            }
        }

        /// <summary>
        /// Sends a body-less DELETE with the caller's headers plus the fixed User-Agent, and has no
        /// try/catch, so failures propagate directly.
        /// </summary>
        public async Task<(string, HttpStatusCode)> DeleteAsync(string pUrl, Dictionary<string, string> pHeader, int pNumeroProposta = 0)
        {
            var result = string.Empty;
            HttpStatusCode statusCode;
            using var request = new HttpRequestMessage(HttpMethod.Delete, pUrl);

            SetupCertificateValidationProtocol(pUrl);
            HTTPSCertificateValidation(pUrl);
            request.TryAddHeaders(pHeader);

            // Adiciona User-Agent para representar a integração
            request.Headers.UserAgent.ParseAdd("LanlaLor/1.0");

            // A DELETE request has no content, so an empty string is logged as the request body.
            var idRequisicao = GerarIdRequisicao(request, request.Content?.ToString() ?? "", pNumeroProposta, MetodosAPI.DELETE);

            using (HttpResponseMessage response = await _httpClient.SendAsync(request))
            {
                statusCode = response.StatusCode;
                result = await response.Content.ReadAsStringAsync();
                _logger.LogDebug("[APILanlaLor|DELETE|Response] StatusCode {0} - Response: {1}", statusCode, result);

                GravarLogResposta(idRequisicao, pUrl, statusCode, result, pNumeroProposta, MetodosAPI.DELETE);
            }
            return (result, statusCode);
        }

        #endregion

        /// <summary>
        /// pForce lets a caller apply the settings to non-https URLs, though every call here passes
        /// only the URL.
        /// </summary>
        private void SetupCertificateValidationProtocol(string pURL, bool pForce = false)
        {
            // Matches "https" anywhere in the URL with a case-sensitive search, not just the
            // scheme.
            if (pURL.IndexOf("https") > -1 || pForce == true)
            {
                // Replaces the process-wide callback with one that accepts a certificate only when
                // there are no SSL policy errors; this is static state shared by every caller in
                // the process.
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(
                        (sender, cert, chain, sslPolicyErrors) =>
                        {
                            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                        }
                    );
                // Limits ServicePointManager to TLS 1.2 and TLS 1.3 process-wide.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12
                                                     | SecurityProtocolType.Tls13;
            }
        }

        private void HTTPSCertificateValidation(string pURL)
        {
            if (pURL.IndexOf("https") > -1)
            {
                // Adds a second, identical delegate to the multicast callback; a multicast
                // delegate returns the last handler's result, which here is the same
                // no-policy-errors check.
                ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
            }
        }

        /// <summary>
        /// Returns the id of the stored request record for linking the response record, or null
        /// when there is no writer, when the context path handled the logging, or when writing
        /// failed; logging failures never stop the request.
        /// </summary>
        private int? GerarIdRequisicao(HttpRequestMessage request, string objetoJson, int numeroProposta, MetodosAPI metodoApi)
        {
            if (_gravaLog == null)
            {
                _logger.LogWarning("Nenhum objeto de gravação de log foi adicionado via DI. A requisição não será gravada");
                return null;
            }

            // Context logging takes priority; a null return then tells GravarLogResposta nothing
            // to link, and the context path handles the response record as well.
            if (TryLogRequisicaoWithContext(request, objetoJson))
            {
                return null;
            }

            try
            {
                _logger.LogTrace("GerarIdRequisição: Proposta {NumeroProposta}", numeroProposta);
                // PathAndQuery drops the scheme and host, so only the path and query string are
                // stored with the request.
                var idRequisicao = _gravaLog.Gravar(
                                    objetoJson,
                                    _iLevelRequestResponse,
                                    numeroProposta,
                                    metodoApi,
                                    request.RequestUri?.PathAndQuery);
                _logger.LogTrace("GerarIdRequisição: Id da requisição: {Id}", idRequisicao);

                return idRequisicao;
            }
            catch (Exception ex)
            {
                // Swallowed on purpose so a log store failure does not block the HTTP call; the
                // response is then written without a linked id.
                _logger.LogError(ex, "Erro ao gravar log da requisição");
            }
            return null;
        }

        /// <summary>
        /// Returns true only when a context with non-blank CallerInfo exists and
        /// GravarLogRequisicao succeeds; an exception from either step is logged and gives false,
        /// so the caller falls back to Gravar.
        /// </summary>
        private bool TryLogRequisicaoWithContext(HttpRequestMessage request, string objetoJson)
        {
            _logger.LogTrace("Tentando encontrar contexto da requisição");

            try
            {
                // Overwrites _context on every request, so a context cleared since the last call
                // is seen as absent here and by the response step.
                _context = ApiRequestContextService.Get();

                if (_context != null &&
                    !string.IsNullOrWhiteSpace(_context.CallerInfo))
                {
                    _logger.LogTrace("Contexto encontrado {CallerInfo} - Proposta {Proposta}", _context.CallerInfo, _context.NumeroProposta);
                    // The HTTP method is converted to the MetodosAPI value by an extension, while
                    // the proposal number comes from the context, not from the method argument.
                    _gravaLog.GravarLogRequisicao(
                        _context.CallerInfo,
                        request.RequestUri?.PathAndQuery,
                        objetoJson,
                        _context?.NumeroProposta,
                        request.Method.GetEnumIxterenMethodApi());

                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erro na tentativa de gravar requisição a partir de um contexto");
                return false;
            }

            _logger.LogTrace("Contexto não definido");

            return false;
        }

        /// <summary>
        /// Mirrors GerarIdRequisicao for the response: context path first, then Gravar with the
        /// status and request id; failures are swallowed so the HTTP result still reaches the
        /// caller.
        /// </summary>
        private void GravarLogResposta(int? idRequisicao, string url, HttpStatusCode httpStatusCode, string responseFromServer, int numeroProposta, MetodosAPI metodo)
        {
            if (_gravaLog == null)
            {
                _logger.LogWarning("Nenhum objeto de gravação de log foi adicionado via DI. A resposta não será gravada");
                return;
            }

            // Relies on _context set during request logging; if the request step skipped context
            // logging, this check is false as well.
            if (TryLogRespostaWithContext(responseFromServer, (int)httpStatusCode))
            {
                return;
            }

            try
            {
                _logger.LogTrace("GravarLogResposta: Proposta {NumeroProposta}", numeroProposta);
                // The full URL is stored here, while the request record stored only PathAndQuery.
                var idResposta = _gravaLog.Gravar(
                                    responseFromServer,
                                    _iLevelRequestResponse,
                                    numeroProposta,
                                    metodo,
                                    url,
                                    (int?)httpStatusCode,
                                    idRequisicao);
                _logger.LogTrace("GravarLogResposta: Id da requisição: {Id}", idResposta);
            }
            catch (Exception ex)
            {
                // The failure is reported through the log writer's own Error method rather than
                // _logger.
                _gravaLog.Error(ex, "Error ao gravar log API da resposta. Proposta {Proposta} - Url {Url}", numeroProposta, url);
            }
        }

        /// <summary>
        /// Does not re-read ApiRequestContextService; it trusts the _context captured when the
        /// request was logged, so both records use the same context.
        /// </summary>
        private bool TryLogRespostaWithContext(string objetoJson, int statusCode)
        {
            _logger.LogTrace("Tentando encontrar contexto da requisição");

            try
            {
                // The same non-blank CallerInfo rule as the request side, so one context either
                // logs both records or neither.
                if (_context != null &&
                    !string.IsNullOrWhiteSpace(_context.CallerInfo))
                {
                    _gravaLog.GravarLogResposta(objetoJson, statusCode);

                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erro na tentativa de gravar requisição a partir de um contexto");
                return false;
            }

            _logger.LogTrace("Contexto não definido");

            return false;
        }

        /// <summary>
        /// Standard dispose pattern; the finalizer suppression has no effect because the class
        /// declares no finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clears the context registered through AddLogApiContext when the instance is
                // disposed, so later instances do not pick up this caller's info.
                ApiRequestContextService.Clear();
            }
        }
    }
}
