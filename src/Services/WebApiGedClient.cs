/*
 * Sends the GED calls through one private EnviarAsync. Each public method picks the HTTP verb and
 * relative path. EnviarAsync then builds the absolute URL, adds the system header and JSON body
 * when given, and deserializes the reply text into the typed response. The request and response
 * classes below are the JSON shapes exchanged, with ArquivoResponse adding the file to
 * BaseResponse.
 */
using System.Net.Http.Json;
using System.Text.Json;
using IXTEREN.ApiCommons.Models.Output;

namespace IXTEREN.ApiCommons.Services;

/// <summary>
/// Client of the GED document API. The system goes in the Sistema header; a reply other than 2xx
/// throws ApiException with its status and body.
/// </summary>
public class WebApiGedClient
{
    private readonly string _baseUrl;
    private readonly HttpClient _httpClient;

    public WebApiGedClient(string baseUrl, HttpClient httpClient)
    {
        _baseUrl = baseUrl.TrimEnd('/');
        _httpClient = httpClient;
    }

    public Task<BaseResponse> SalvarDocumentoAsync(int sistema, GEDRequest request) =>
        EnviarAsync<BaseResponse>(HttpMethod.Post, "api/documentos", sistema, request);

    public Task<ArquivoResponse> DownloadDocumentoAsync(int sistema, GEDRequest request) =>
        EnviarAsync<ArquivoResponse>(HttpMethod.Get, CaminhoDocumento(request), sistema);

    /// <summary>
    /// All the proposal's documents in one zip file.
    /// </summary>
    public Task<ArquivoResponse> DownloadTodosDocumentosAsync(int sistema, GEDRequest request) =>
        EnviarAsync<ArquivoResponse>(HttpMethod.Get, $"api/documentos/{request.NumeroProposta}", sistema);

    public Task<BaseResponse> DeletarDocumentoAsync(int sistema, GEDRequest request) =>
        EnviarAsync<BaseResponse>(HttpMethod.Delete, CaminhoDocumento(request), sistema);

    /// <summary>
    /// The null system leaves out the Sistema header for the health route.
    /// </summary>
    public Task<OutputHealthCheck> HealthCheckAsync() =>
        EnviarAsync<OutputHealthCheck>(HttpMethod.Get, "hc", null);

    /// <summary>
    /// Escaping keeps the file name as one path segment: "nota fiscal.pdf" becomes
    /// "nota%20fiscal.pdf" and "a/b" becomes "a%2Fb".
    /// </summary>
    private static string CaminhoDocumento(GEDRequest request) =>
        $"api/documentos/{request.NumeroProposta}/{Uri.EscapeDataString(request.NomeArquivo)}";

    /// <summary>
    /// Only SalvarDocumentoAsync passes a body; the other calls send none.
    /// </summary>
    private async Task<TResponse> EnviarAsync<TResponse>(HttpMethod metodo, string caminho, int? sistema, GEDRequest? corpo = null)
    {
        // The using disposes the request and its content once the reply has been read.
        using var request = new HttpRequestMessage(metodo, $"{_baseUrl}/{caminho}");
        if (sistema is not null)
        {
            request.Headers.Add("Sistema", sistema.ToString());
        }
        if (corpo is not null)
        {
            request.Content = JsonContent.Create(corpo);
        }

        using var response = await _httpClient.SendAsync(request);
        // The body is read before the status check so that error replies carry their text into the
        // exception.
        var conteudo = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            throw new ApiException((int)response.StatusCode, conteudo);
        }

        // JsonSerializerOptions.Web matches property names case-insensitively and expects
        // camelCase. A literal null body deserializes to null and throws ApiException even on a
        // 2xx status, while malformed JSON throws JsonException.
        return JsonSerializer.Deserialize<TResponse>(conteudo, JsonSerializerOptions.Web)
            ?? throw new ApiException((int)response.StatusCode, conteudo);
    }
}

public class GEDRequest
{
    public int NumeroProposta { get; set; }
    public string NomeArquivo { get; set; } = string.Empty;
    public string? ArquivoBase64 { get; set; }
}

public class BaseResponse
{
    public bool Sucesso { get; set; }
    public string? Mensagem { get; set; }
}

public class ArquivoResponse : BaseResponse
{
    public string NomeArquivo { get; set; } = string.Empty;
    public string MimeType { get; set; } = string.Empty;
    public string ArquivoBase64 { get; set; } = string.Empty;
}

/// <summary>
/// Keeps the raw status and reply text apart from the message, which joins both.
/// </summary>
public class ApiException : System.Exception
{
    public int StatusCode { get; }
    public string Response { get; }

    public ApiException(int statusCode, string response)
        : base($"GED respondeu com status {statusCode}: {response}")
    {
        StatusCode = statusCode;
        Response = response;
    }
}
