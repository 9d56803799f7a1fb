// Stand-in for the IXTEREN.Padrao package (not served by any registry): only the members this library calls.
using System.Net;

namespace IXTEREN.Padrao.Exceptions;

public class BaseIxterenException : Exception
{
    /// <summary>
    /// Status HTTP a devolver ao consumidor; nulo para usar o status do tipo da exceção.
    /// </summary>
    public int? StatusCodeParceiro { get; set; }

    public BaseIxterenException(string message, params object[] args)
        : base(args.Length > 0 ? string.Format(message, args) : message)
    {
    }
}

public class UnauthorizedException(string message, params object[] args) : BaseIxterenException(message, args);

/// <summary>
/// Erro de negócio cuja mensagem é mostrada ao consumidor.
/// </summary>
public class MsgErroException(string message) : BaseIxterenException(message);

public static class ExceptionExtensions
{
    public const string ChaveStatusCodeParceiro = "StatusCodeParceiro";
    public const string ChaveRespostaParceiro = "RespostaParceiro";

    /// <summary>
    /// Anexa à exceção o status e o corpo devolvidos pela API parceira.
    /// </summary>
    public static TException AddRespostaParceiro<TException>(this TException exception, HttpStatusCode statusCode, string resposta)
        where TException : Exception
    {
        exception.Data[ChaveStatusCodeParceiro] = (int)statusCode;
        exception.Data[ChaveRespostaParceiro] = resposta;
        return exception;
    }
}
