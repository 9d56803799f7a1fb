// Stand-in for the IXTEREN.Padrao package's log recorder (not served by any registry): instead of the
// maker's log database, each record is appended as one JSON line to a file.
using System.Text.Json;
using IXTEREN.Padrao.Interfaces;
using IXTEREN.Padrao.Tipos;

namespace IXTEREN.Padrao;

public sealed class GravaLog : IGravaLog
{
    private readonly string _caminhoArquivo;
    private readonly object _trava = new();
    private int _ultimoId;
    private int? _ultimaRequisicao;

    /// <summary>
    /// Os ids continuam a contagem das linhas que o arquivo já tem.
    /// </summary>
    public GravaLog(string caminhoArquivo)
    {
        _caminhoArquivo = Path.GetFullPath(caminhoArquivo);
        Directory.CreateDirectory(Path.GetDirectoryName(_caminhoArquivo)!);
        _ultimoId = File.Exists(_caminhoArquivo) ? File.ReadLines(_caminhoArquivo).Count() : 0;
    }

    public int Gravar(string conteudo, NLog.LogLevel nivel, int numeroProposta, MetodosAPI metodo, string? url, int? statusCode = null, int? idRequisicao = null) =>
        Escrever(new { Tipo = statusCode is null ? "Requisicao" : "Resposta", Nivel = nivel.Name, NumeroProposta = numeroProposta, Metodo = metodo.ToString(), Url = url, StatusCode = statusCode, IdRequisicao = idRequisicao, Conteudo = conteudo });

    public void GravarLogRequisicao(string callerInfo, string? url, string conteudo, int? numeroProposta, MetodosAPI metodo)
    {
        lock (_trava)
        {
            _ultimaRequisicao = Escrever(new { Tipo = "Requisicao", CallerInfo = callerInfo, NumeroProposta = numeroProposta, Metodo = metodo.ToString(), Url = url, Conteudo = conteudo });
        }
    }

    public void GravarLogResposta(string conteudo, int statusCode)
    {
        lock (_trava)
        {
            Escrever(new { Tipo = "Resposta", StatusCode = statusCode, IdRequisicao = _ultimaRequisicao, Conteudo = conteudo });
        }
    }

    public void Error(Exception ex, string mensagem, params object?[] args) =>
        Escrever(new { Tipo = "Erro", Mensagem = mensagem, Argumentos = args.Select(arg => arg?.ToString()), Excecao = ex.ToString() });

    private int Escrever<TRegistro>(TRegistro registro)
    {
        lock (_trava)
        {
            var id = ++_ultimoId;
            var linha = JsonSerializer.Serialize(new { Id = id, DataHora = DateTimeOffset.Now, Registro = registro });
            File.AppendAllText(_caminhoArquivo, linha + Environment.NewLine);
            return id;
        }
    }
}
