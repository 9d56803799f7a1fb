// Stand-in for the IXTEREN.Padrao package's proposal service (not served by any registry): instead of the
// maker's proposal database, the documents it is given are kept in memory.
using IXTEREN.Padrao.Interfaces;

namespace IXTEREN.Padrao;

public sealed record DocumentoProposta(int NumeroProposta, string NomeArquivo, Enum TipoDocumento, string Formato, int Tamanho, int CodigoUsuario) : IPropostaDocumento;

public sealed class PropostaService : IPropostaService
{
    private readonly List<DocumentoProposta> _documentos = [];

    public IReadOnlyList<DocumentoProposta> Documentos
    {
        get
        {
            lock (_documentos)
            {
                return [.. _documentos];
            }
        }
    }

    public void IncluirDocumento(int numeroProposta, string nomeArquivo, Enum tipoDocumento, string formato, int tamanho, int codigoUsuario)
    {
        lock (_documentos)
        {
            _documentos.Add(new DocumentoProposta(numeroProposta, nomeArquivo, tipoDocumento, formato, tamanho, codigoUsuario));
        }
    }
}
