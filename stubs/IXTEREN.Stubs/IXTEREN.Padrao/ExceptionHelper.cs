// Stand-in for the IXTEREN.Padrao package (not served by any registry): only the members this library calls.
using System.Net;
using IXTEREN.Padrao.Exceptions;
using IXTEREN.Padrao.Modelos;

namespace IXTEREN.Padrao;

public static class ExceptionHelper
{
    /// <summary>
    /// Mensagem da exceção mais interna. A lista traz a cadeia, da externa à mais interna, quando há
    /// exceções internas; é nula quando não há.
    /// </summary>
    public static string GetInnermostExceptionMessage(Exception exception, out List<Exception>? listaExcecoes)
    {
        var cadeia = new List<Exception> { exception };
        while (cadeia[^1].InnerException is { } interna)
        {
            cadeia.Add(interna);
        }

        listaExcecoes = cadeia.Count > 1 ? cadeia : null;
        return cadeia[^1].Message;
    }

    public static HttpStatusCode GetExceptionCorrespondingStatusCode(Exception exception) => exception switch
    {
        UnauthorizedException => HttpStatusCode.Unauthorized,
        MsgErroException => HttpStatusCode.BadRequest,
        _ => HttpStatusCode.InternalServerError
    };

    public static OutputErrorApi ToOutputErrorApi(this Exception exception)
    {
        var resultado = new OutputErrorApi
        {
            Mensagem = exception.Message,
            StackTrace = exception.StackTrace,
            TipoExcecao = exception.GetType().Name,
            Detalhes = []
        };

        if (exception.Data[ExceptionExtensions.ChaveRespostaParceiro] is string resposta)
        {
            resultado.Detalhes.Add($"Resposta parceiro ({exception.Data[ExceptionExtensions.ChaveStatusCodeParceiro]}): {resposta}");
        }

        return resultado;
    }
}
