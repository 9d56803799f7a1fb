/*
 * Builds the GED storage path for a proposal document as GED directory, then a folder named by the
 * proposal number, then the file name, and rejects names that resolve outside that folder.
 */
using IXTEREN.Padrao.Interfaces;

namespace IXTEREN.ApiCommons.Models.Configuration
{
    public static class BaseAppSettingsExtensionMethods
    {
        public static string CaminhoDocumentoGed(this IAppSettings appSettings, IPropostaDocumento pPropostaDocumento)
        {
            return appSettings.CaminhoDocumentoGed(pPropostaDocumento.NumeroProposta, pPropostaDocumento.NomeArquivo);
        }
        public static string CaminhoDocumentoGed(this IAppSettings appSettings, int numeroProposta, string nomeArquivo)
        {
            var pastaProposta = System.IO.Path.Combine(appSettings.DiretorioGED, numeroProposta.ToString());
            var caminho = System.IO.Path.Combine(pastaProposta, nomeArquivo);
            // A rooted nomeArquivo replaces the whole path in Path.Combine, and ".." can climb
            // out; both are rejected, e.g. "../x.pdf" resolves beside the proposal folder.
            if (!EstaDentroDaPasta(pastaProposta, caminho))
            {
                throw new System.ArgumentException("O nome do arquivo deve indicar um arquivo dentro da pasta da proposta.", nameof(nomeArquivo));
            }
            return caminho;
        }

        private static bool EstaDentroDaPasta(string pasta, string caminho)
        {
            // The trailing separator stops folder "12" from prefix-matching a sibling "123".
            var pastaCompleta = System.IO.Path.TrimEndingDirectorySeparator(System.IO.Path.GetFullPath(pasta)) + System.IO.Path.DirectorySeparatorChar;
            var caminhoCompleto = System.IO.Path.GetFullPath(caminho);
            return caminhoCompleto.StartsWith(pastaCompleta, System.StringComparison.Ordinal);
        }

    }

}
