/*
 * Saves proposal documents as files under the configured GED directory, registers each one through
 * the proposal service, and reads stored documents back as a MIME type plus base64 content.
 * Attaching writes the file first and calls IncluirDocumento only when the write succeeded.
 * Rejected names, files that already exist and unresolvable directories are logged and silently
 * skipped. A blank DiretorioGED throws instead.
 */
using IXTEREN.ApiCommons.Models.Configuration;
using IXTEREN.Padrao.Exceptions;
using IXTEREN.Padrao.Interfaces;
using IAppSettings = IXTEREN.ApiCommons.Models.Configuration.IAppSettings;
using InternalServerErrorException = IXTEREN.ApiCommons.Models.Exception.InternalServerErrorException;
using IXTEREN.Padrao.Modelos;
using HeyRed.Mime;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace IXTEREN.ApiCommons.Services
{
	public class GedService<T> : BaseService, IGedService<T>
		where T : Enum
	{
		private readonly IPropostaService _propostaService;

		public GedService(ILogger<GedService<T>> logger, IOptions<IAppSettings> appSettings, IPropostaService propostaService) : base(logger, appSettings.Value)
		{
			_propostaService = propostaService;
		}

		public void AnexarDocumentoProposta(int pNumeroProposta, string pArquivoBase64, string pNomeArquivo, T pTipoDocumento, int pCodigoUsuario, bool pDocumentoInterno = false, string pFormato = "pdf")
		{
			// Convert.FromBase64String throws FormatException on malformed input before anything
			// touches the disk.
			AnexarDocumentoProposta(pNumeroProposta, Convert.FromBase64String(pArquivoBase64), pNomeArquivo, pTipoDocumento, pCodigoUsuario, pDocumentoInterno, pFormato);
		}

		public void AnexarDocumentoProposta(int pNumeroProposta, byte[] pArquivo, string pNomeArquivo, T pTipoDocumento, int pCodigoUsuario, bool pDocumentoInterno = false, string pFormato = "pdf")
		{
			// The caller is not told when the write is skipped. In that case no document record is
			// created.
			if (GravarArquivoDiretorioGed(pNumeroProposta, pArquivo, pNomeArquivo, out int tamanho))
			{
				_propostaService.IncluirDocumento(pNumeroProposta, pNomeArquivo, pTipoDocumento, pFormato, tamanho, pCodigoUsuario);
			}
		}

		private bool GravarArquivoDiretorioGed(int pNumeroProposta, byte[] pArquivo, string pNomeArquivo, out int pTamanho)
		{
			// On every false return the size stays 0.
			pTamanho = 0;

			if (string.IsNullOrWhiteSpace(_appSettings.DiretorioGED))
			{
				throw new InternalServerErrorException("Propriedade DiretorioGED não preenchida no arquivo appsettings.json");
			}

			string caminhoArquivo = _appSettings.CaminhoDocumentoGed(pNumeroProposta, pNomeArquivo);

			// This rejects names that resolve outside the GED root, for example names containing
			// "..", before any directory is created.
			if (!EstaDentroDoDiretorio(_appSettings.DiretorioGED, caminhoArquivo))
			{
				_logger.LogWarning("Nome de documento ('{NomeArquivo}') inválido para proposta {NumeroProposta}. ", pNomeArquivo, pNumeroProposta);
				return false;
			}

			if (File.Exists(caminhoArquivo))
			{
				_logger.LogWarning("Documento ('{NomeArquivo}') já existe no diretório para proposta {NumeroProposta}. ", pNomeArquivo, pNumeroProposta);
				return false;
			}

			string? caminhoDoDiretorio = Path.GetDirectoryName(caminhoArquivo);

			if (string.IsNullOrEmpty(caminhoDoDiretorio))
			{
				_logger.LogWarning("Impossível de encontrar o diretório GED da proposta, favor verificar a propriedade DiretorioGED no arquivo appsettings.json");
				return false;
			}

			// CreateDirectory also builds any missing parent folders.
			if (!Directory.Exists(caminhoDoDiretorio))
			{
				Directory.CreateDirectory(caminhoDoDiretorio);
			}

			// FileMode.CreateNew throws rather than truncate a file created between the existence
			// check and this line.
			using FileStream arquivoFisico = new(caminhoArquivo, FileMode.CreateNew, FileAccess.Write);

			// The recorded size is the byte count written, which is the decoded length and not the
			// base64 length.
			pTamanho = pArquivo.Length;
			arquivoFisico.Write(pArquivo, 0, pTamanho);
			arquivoFisico.Close();
			return true;
		}

		private static bool EstaDentroDoDiretorio(string pDiretorioBase, string pCaminho)
		{
			string baseCompleta = Path.GetFullPath(pDiretorioBase);

			// The trailing separator stops a sibling such as "/ged2/x" from passing as inside
			// "/ged". Because "/ged2/x" does not start with "/ged/", it is rejected.
			if (!Path.EndsInDirectorySeparator(baseCompleta))
			{
				baseCompleta += Path.DirectorySeparatorChar;
			}

			// Windows paths are case-insensitive, so the prefix test ignores case only there.
			StringComparison comparacao = OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			return Path.GetFullPath(pCaminho).StartsWith(baseCompleta, comparacao);
		}

		protected bool TryGetDocumentoProposta(IPropostaDocumento pPropostaDocumento, out string mimeType, out string arquivoBase64)
		{
			// Both outputs are empty strings on every false path.
			mimeType = arquivoBase64 = string.Empty;

			if (pPropostaDocumento is null)
			{
				return false;
			}

			string caminhoArquivo = _appSettings.CaminhoDocumentoGed(pPropostaDocumento);

			if (!File.Exists(caminhoArquivo))
			{
				_logger.LogWarning("Arquivo não encontrado {0}", caminhoArquivo);
				return false;
			}

			byte[] bytes = File.ReadAllBytes(caminhoArquivo);

			// An empty file is treated as unavailable, the same as a missing one.
			if (bytes is null || bytes.Length == 0)
			{
				_logger.LogWarning("Arquivo vazio {0}", caminhoArquivo);
				return false;
			}


			// The MIME type comes from the path's extension, not from the file's bytes.
			mimeType = MimeTypesMap.GetMimeType(caminhoArquivo);
			arquivoBase64 = Convert.ToBase64String(bytes);

			return true;
		}
	}
}
