using IXTEREN.ApiCommons.Models.Output;
using IXTEREN.Padrao.Interfaces;
using IXTEREN.Padrao.Tipos;

namespace IXTEREN.ApiCommons.Services;

/// <summary>
/// Proposal documents: the async methods use the remote GED API, the others the local DiretorioGED folder.
/// </summary>
public interface IGedService
{
    Task<BaseResponse> SalvarDocumentoAsync(int sistema, GEDRequest request);
    Task<ArquivoResponse> DownloadDocumentoAsync(int sistema, GEDRequest request);
    Task<ArquivoResponse> DownloadTodosDocumentosAsync(int sistema, GEDRequest request);
    Task<BaseResponse> DeletarDocumentoAsync(int sistema, GEDRequest request);
    Task<OutputHealthCheck> HealthCheckAsync();
    void AnexarDocumentoProposta(int pNumeroProposta, string pArquivoBase64, string pNomeArquivo, TipoDocumento pTipoDocumento, int pCodigoUsuario, bool pDocumentoInterno = false, string pFormato = "pdf");
    void AnexarDocumentoProposta(int pNumeroProposta, byte[] pArquivo, string pNomeArquivo, TipoDocumento pTipoDocumento, int pCodigoUsuario, bool pDocumentoInterno = false, string pFormato = "pdf");
    bool GravarArquivoDiretorioGed(int pNumeroProposta, byte[] pArquivo, string pNomeArquivo, out int pTamanho);
    bool TryGetDocumentoProposta(IPropostaDocumento propostaDoc, out string mimeType, out string arquivoBase64);
}

/// <summary>
/// Attaches proposal documents in the local DiretorioGED folder, with the document type given as T.
/// </summary>
public interface IGedService<T>
    where T : Enum
{
    void AnexarDocumentoProposta(int pNumeroProposta, string pArquivoBase64, string pNomeArquivo, T pTipoDocumento, int pCodigoUsuario, bool pDocumentoInterno = false, string pFormato = "pdf");
    void AnexarDocumentoProposta(int pNumeroProposta, byte[] pArquivo, string pNomeArquivo, T pTipoDocumento, int pCodigoUsuario, bool pDocumentoInterno = false, string pFormato = "pdf");
}
