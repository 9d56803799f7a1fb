// Stand-in for the IXTEREN.Padrao package (not served by any registry): only the members this library calls.
using System.Net;
using System.Text;
using Microsoft.Extensions.Logging;

namespace IXTEREN.Padrao.Tipos;

public enum MetodosAPI
{
    GET,
    POST,
    PUT,
    PATCH,
    DELETE
}

public enum TipoDocumento
{
    Outros = 0,
    DocumentoIdentificacao = 1,
    ComprovanteResidencia = 2,
    Contrato = 3
}

public static class HttpExtensions
{
    public static MetodosAPI GetEnumIxterenMethodApi(this HttpMethod metodo) =>
        Enum.Parse<MetodosAPI>(metodo.Method, ignoreCase: true);

    public static bool IsSucess(this HttpStatusCode statusCode) => (int)statusCode is >= 200 and <= 299;

    public static bool IsntSucess(this HttpStatusCode statusCode) => !statusCode.IsSucess();

    /// <summary>
    /// Adiciona cada cabeçalho sem validar o valor; um dicionário nulo não muda nada.
    /// </summary>
    public static void TryAddHeaders(this HttpRequestMessage request, Dictionary<string, string>? headers)
    {
        foreach (var header in headers ?? [])
        {
            request.Headers.TryAddWithoutValidation(header.Key, header.Value);
        }
    }

    /// <summary>
    /// Escreve em Debug o comando curl equivalente à requisição.
    /// </summary>
    public static void LogToCurl(this HttpRequestMessage request, ILogger logger)
    {
        if (!logger.IsEnabled(LogLevel.Debug))
        {
            return;
        }

        var curl = new StringBuilder($"curl -X {request.Method} '{request.RequestUri}'");
        var headers = request.Content is null ? request.Headers : request.Headers.Concat(request.Content.Headers);
        foreach (var header in headers)
        {
            curl.Append($" -H '{header.Key}: {string.Join(", ", header.Value)}'");
        }
        if (request.Content is not null)
        {
            curl.Append($" -d '{request.Content.ReadAsStringAsync().GetAwaiter().GetResult()}'");
        }
        logger.LogDebug("{Curl}", curl.ToString());
    }
}
