/*
 * Forwards document save, download, bulk download, delete and health-check calls to a remote GED
 * web API through one WebApiGedClient built at construction. Each async method logs an
 * ApiException and rethrows it, leaving callers to handle the failure. The synchronous members
 * work on a local GED directory instead: AnexarDocumentoProposta writes the bytes through
 * GravarArquivoDiretorioGed and records the document through the proposal service only when that
 * write returns true. TryGetDocumentoProposta reads a stored file back as Base64 with a MIME type.
 */
using System;
using System.IO;
using IXTEREN.Padrao;
using IXTEREN.Padrao.Exceptions;
using IXTEREN.Padrao.Interfaces;
using IAppSettings = IXTEREN.ApiCommons.Models.Configuration.IAppSettings;
using InternalServerErrorException = IXTEREN.ApiCommons.Models.Exception.InternalServerErrorException;
using IXTEREN.Padrao.Tipos;
using IXTEREN.ApiCommons.Models.Configuration;
using IXTEREN.ApiCommons.Models.Output;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using HeyRed.Mime;
using System.Net.Http;
using System.Threading.Tasks;

namespace IXTEREN.ApiCommons.Services;

public class GedService : BaseService, IGedService, IScoped
{
    /// <summary>
    /// Built once per service instance with the configured base URL and an HttpClient that already
    /// carries the API key header.
    /// </summary>
    private readonly WebApiGedClient _client;
    private readonly ILogger<GedService> _logger;
    private readonly IPropostaService? _propostaService;

    public GedService(ILogger<GedService> logger, IAppSettings appSettings, IServiceProvider serviceProvider, IHttpClientFactory httpClientFactory) : base(logger, appSettings)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // Resolved with GetService, so it is null when no IPropostaService is registered; only the
        // byte-array attach overload dereferences it.
        _propostaService = serviceProvider.GetService<IPropostaService>();

        // Both settings are checked before any client is built, so a missing URL or key makes
        // resolving this service throw rather than failing on the first remote call.
        if (string.IsNullOrWhiteSpace(appSettings.UrlApiGed))
        {
            throw new InvalidOperationException("UrlApiGed não configurada nas variáveis de ambiente.");
        }

        if (string.IsNullOrWhiteSpace(appSettings.ApiKeyGed))
        {
            throw new InvalidOperationException("ApiKeyGed não configurada nas variáveis de ambiente.");
        }

        var httpClient = httpClientFactory.CreateClient();
        // Added to the default headers, so every request sent through _client carries the key
        // without each method setting it.
        httpClient.DefaultRequestHeaders.Add("x-api-key", appSettings.ApiKeyGed);
        _client = new WebApiGedClient(appSettings.UrlApiGed, httpClient);
    }

    public async Task<BaseResponse> SalvarDocumentoAsync(int sistema, GEDRequest request)
    {
        try
        {
            // Only ApiException is caught and logged; the bare throw keeps the original stack
            // trace, and other exception types pass through unlogged.
            return await _client.SalvarDocumentoAsync(sistema, request);
        }
        catch (ApiException ex)
        {
            _logger.LogError(ex, "Erro ao salvar documento no GED remoto.");
            throw;
        }
    }

    public async Task<ArquivoResponse> DownloadDocumentoAsync(int sistema, GEDRequest request)
    {
        try
        {
            return await _client.DownloadDocumentoAsync(sistema, request);
        }
        catch (ApiException ex)
        {
            _logger.LogError(ex, "Erro ao baixar documento do GED remoto.");
            throw;
        }
    }

    public async Task<ArquivoResponse> DownloadTodosDocumentosAsync(int sistema, GEDRequest request)
    {
        try
        {
            return await _client.DownloadTodosDocumentosAsync(sistema, request);
        }
        catch (ApiException ex)
        {
            _logger.LogError(ex, "Erro ao baixar todos documentos do GED remoto.");
            throw;
        }
    }

    public async Task<BaseResponse> DeletarDocumentoAsync(int sistema, GEDRequest request)
    {
        try
        {
            return await _client.DeletarDocumentoAsync(sistema, request);
        }
        catch (ApiException ex)
        {
            _logger.LogError(ex, "Erro ao deletar documento no GED remoto.");
            throw;
        }
    }

    public async Task<OutputHealthCheck> HealthCheckAsync()
    {
        try
        {
            return await _client.HealthCheckAsync();
        }
        catch (ApiException ex)
        {
            _logger.LogError(ex, "Erro ao executar HealthCheck do GED remoto.");
            throw;
        }
    }

    [Obsolete("Use SalvarDocumentoAsync em vez deste método.")]
    public void AnexarDocumentoProposta(int pNumeroProposta, string pArquivoBase64, string pNomeArquivo, TipoDocumento pTipoDocumento, int pCodigoUsuario, bool pDocumentoInterno = false, string pFormato = "pdf")
    {
        // Invalid Base64 throws FormatException here, before any file is written or any record is
        // created.
        var arquivoBase64 = Convert.FromBase64String(pArquivoBase64);
        AnexarDocumentoProposta(pNumeroProposta, arquivoBase64, pNomeArquivo, pTipoDocumento, pCodigoUsuario, pDocumentoInterno, pFormato);
    }

    [Obsolete("Use SalvarDocumentoAsync em vez deste método.")]
    public void AnexarDocumentoProposta(int pNumeroProposta, byte[] pArquivo, string pNomeArquivo, TipoDocumento pTipoDocumento, int pCodigoUsuario, bool pDocumentoInterno = false, string pFormato = "pdf")
    {
        // When the file already exists or the directory cannot be derived, the write returns false
        // and no document record is created, with no exception raised.
        if (GravarArquivoDiretorioGed(pNumeroProposta, pArquivo, pNomeArquivo, out var tamanho))
        {
            _propostaService!.IncluirDocumento(pNumeroProposta, pNomeArquivo, pTipoDocumento, pFormato, tamanho, pCodigoUsuario);
        }
    }

    [Obsolete("Utilize os métodos assíncronos remotos para salvar e obter documentos.")]
    public bool GravarArquivoDiretorioGed(int pNumeroProposta, byte[] pArquivo, string pNomeArquivo, out int pTamanho)
    {
        // Set first because an out parameter must be assigned on every return path, including the
        // early false returns.
        pTamanho = 0;
        if (string.IsNullOrWhiteSpace(_appSettings.DiretorioGED))
        {
            throw new InternalServerErrorException("Propriedade DiretorioGED não preenchida.");
        }

        // The full path depends on both the proposal number and the file name, so the same name
        // may be stored once for each proposal.
        var caminhoArquivo = _appSettings.CaminhoDocumentoGed(pNumeroProposta, pNomeArquivo);
        // An existing file is never overwritten: the call returns false and pTamanho stays 0, and
        // FileMode.CreateNew below throws for a file created after this check.
        if (File.Exists(caminhoArquivo))
        {
            _logger.LogWarning("Documento ('{NomeArquivo}') já existe no diretório para proposta {NumeroProposta}.", pNomeArquivo, pNumeroProposta);
            return false;
        }

        // GetDirectoryName yields null or empty for a path with no directory part, such as a root
        // path; that case is logged and reported as false.
        var dirGed = Path.GetDirectoryName(caminhoArquivo);
        if (string.IsNullOrEmpty(dirGed))
        {
            _logger.LogWarning("Diretório GED inválido: {0}", caminhoArquivo);
            return false;
        }

        if (!Directory.Exists(dirGed))
        {
            // CreateDirectory also creates any missing parent directories along the path.
            Directory.CreateDirectory(dirGed);
        }

        using (FileStream stream = new(caminhoArquivo, FileMode.CreateNew, FileAccess.Write))
        {
            // The size reported back is the byte count written; for example, a 2,048-byte array
            // gives pTamanho 2048, which the attach method passes to IncluirDocumento.
            pTamanho = pArquivo.Length;
            stream.Write(pArquivo, 0, pTamanho);
        }

        return true;
    }

    [Obsolete("Utilize DownloadDocumentoAsync ou DownloadTodosDocumentosAsync.")]
    public bool TryGetDocumentoProposta(IPropostaDocumento propostaDoc, out string mimeType, out string arquivoBase64)
    {
        // Both outputs stay empty strings on every false return.
        mimeType = arquivoBase64 = string.Empty;
        if (propostaDoc == null)
        {
            return false;
        }

        var caminhoArquivo = _appSettings.CaminhoDocumentoGed(propostaDoc);
        if (!File.Exists(caminhoArquivo))
        {
            _logger.LogWarning("Arquivo não encontrado localmente: {0}", caminhoArquivo);
            return false;
        }

        var documentByteArray = File.ReadAllBytes(caminhoArquivo);
        // A zero-length file is treated like a missing one, so callers never receive an empty
        // Base64 string with a true result.
        if (documentByteArray.Length == 0)
        {
            _logger.LogWarning("Arquivo vazio {0}", caminhoArquivo);
            return false;
        }

        // The MIME type comes from the file name's extension, not from the file's contents; a path
        // ending in .pdf yields application/pdf.
        mimeType = MimeTypesMap.GetMimeType(caminhoArquivo);
        arquivoBase64 = Convert.ToBase64String(documentByteArray);
        return true;
    }
}
