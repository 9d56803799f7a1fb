// Stand-in for the IXTEREN.Padrao package (not served by any registry): only the members this library calls.
using IXTEREN.Padrao.Tipos;

namespace IXTEREN.Padrao.Interfaces;

public interface IAppSettings
{
    int Produto { get; }
    string DiretorioGED { get; }
}

public interface IConfigAmbiente
{
    string UrlApiGed { get; }
    string ApiKeyGed { get; }
}

/// <summary>
/// Marca um serviço de ciclo de vida por escopo.
/// </summary>
public interface IScoped
{
}

/// <summary>
/// Marca um serviço de ciclo de vida transitório.
/// </summary>
public interface ITransient
{
}

public interface IPropostaDocumento
{
    int NumeroProposta { get; }
    string NomeArquivo { get; }
}

public interface IPropostaService
{
    void IncluirDocumento(int numeroProposta, string nomeArquivo, Enum tipoDocumento, string formato, int tamanho, int codigoUsuario);
}

/// <summary>
/// Gravação dos logs de requisição e resposta das chamadas a APIs externas.
/// </summary>
public interface IGravaLog
{
    /// <summary>
    /// Grava uma requisição (sem status) ou uma resposta ligada a idRequisicao; devolve o id do registro.
    /// </summary>
    int Gravar(string conteudo, NLog.LogLevel nivel, int numeroProposta, MetodosAPI metodo, string? url, int? statusCode = null, int? idRequisicao = null);

    void GravarLogRequisicao(string callerInfo, string? url, string conteudo, int? numeroProposta, MetodosAPI metodo);

    /// <summary>
    /// Grava a resposta da última requisição gravada por GravarLogRequisicao.
    /// </summary>
    void GravarLogResposta(string conteudo, int statusCode);

    void Error(Exception ex, string mensagem, params object?[] args);
}
