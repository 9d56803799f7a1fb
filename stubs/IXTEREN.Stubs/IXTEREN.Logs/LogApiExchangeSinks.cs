// Stand-in for the IXTEREN.Logs package (not served by any registry): only the members this library calls.
using IXTEREN.Logs.Interfaces;
using IXTEREN.Logs.Models;
using IXTEREN.Padrao.Interfaces;
using IXTEREN.Padrao.Tipos;

namespace IXTEREN.Logs.Services;

/// <summary>
/// Grava cada troca pelo IGravaLog: a requisição, e a resposta ligada ao id dela.
/// </summary>
public sealed class LegacyLogApiExchangeSink(IGravaLog gravaLog) : ILogApiExchangeSink
{
    public Task PersistAsync(IReadOnlyList<LogApiExchange> exchanges, CancellationToken cancellationToken)
    {
        foreach (var troca in exchanges)
        {
            var metodo = Enum.Parse<MetodosAPI>(troca.Method, ignoreCase: true);
            var idRequisicao = gravaLog.Gravar(troca.RequestBody ?? string.Empty, NLog.LogLevel.Info, troca.NumeroProposta ?? 0, metodo, troca.Url);
            gravaLog.Gravar(troca.ResponseBody ?? string.Empty, NLog.LogLevel.Info, troca.NumeroProposta ?? 0, metodo, troca.Url, troca.StatusCode, idRequisicao);
        }

        return Task.CompletedTask;
    }
}

public sealed class LogApiDefaultTransientFailureDetector : ILogApiTransientFailureDetector
{
    public bool IsTransient(Exception exception) => exception is HttpRequestException or TimeoutException or IOException;
}
