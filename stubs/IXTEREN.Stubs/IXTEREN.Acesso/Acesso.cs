// Stand-in for the IXTEREN.Acesso package, the maker's sign-in service (not served by any registry): a plain
// stand-in that checks users against a small JSON file, usuarios.json beside the assembly, or the file
// named by the IXTEREN_ACESSO_USUARIOS environment variable.
using System.Runtime.InteropServices;
using System.Security;
using System.Text.Json;
using IXTEREN.Acesso.DML;
using IXTEREN.Acesso.DML.TiposAcesso;

namespace IXTEREN.Acesso.DML.TiposAcesso
{
    public enum TipoProduto
    {
        Wallet = 1,
        OnCred = 2
    }
}

namespace IXTEREN.Acesso.DML
{
    public class Usuario
    {
        public int CodigoUsuario { get; set; }
        public string Login { get; set; } = string.Empty;
    }
}

namespace IXTEREN.Acesso.BLL
{
    internal sealed record UsuarioCadastrado(TipoProduto Produto, int CodigoUsuario, string Login, string Senha);

    internal static class CadastroUsuarios
    {
        public const string VariavelArquivo = "IXTEREN_ACESSO_USUARIOS";

        /// <summary>
        /// Lê o arquivo a cada consulta, para que uma mudança nele valha sem reiniciar a API.
        /// </summary>
        public static UsuarioCadastrado? Buscar(TipoProduto produto, string login)
        {
            var caminho = Environment.GetEnvironmentVariable(VariavelArquivo) is { Length: > 0 } variavel
                ? variavel
                : Path.Combine(AppContext.BaseDirectory, "usuarios.json");
            var usuarios = JsonSerializer.Deserialize<List<UsuarioCadastrado>>(File.ReadAllText(caminho)) ?? [];
            return usuarios.FirstOrDefault(usuario => usuario.Produto == produto &&
                string.Equals(usuario.Login, login, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class BoLogin(TipoProduto produto)
    {
        public bool ValidarUsuario(string ipCliente, string login, SecureString senha, string aplicacao, out Usuario usuario, out string mensagemRetorno)
        {
            var cadastrado = CadastroUsuarios.Buscar(produto, login);
            if (cadastrado is null || cadastrado.Senha != TextoDe(senha))
            {
                usuario = null!;
                mensagemRetorno = "Usuário ou senha inválidos.";
                return false;
            }

            usuario = new Usuario { CodigoUsuario = cadastrado.CodigoUsuario, Login = cadastrado.Login };
            mensagemRetorno = string.Empty;
            return true;
        }

        private static string TextoDe(SecureString senha)
        {
            var ponteiro = Marshal.SecureStringToGlobalAllocUnicode(senha);
            try
            {
                return Marshal.PtrToStringUni(ponteiro) ?? string.Empty;
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ponteiro);
            }
        }
    }

    public class BoUsuario(TipoProduto produto)
    {
        /// <summary>
        /// Nulo quando o login não está cadastrado para o produto.
        /// </summary>
        public Usuario? ConsultarUsuario_Login(string login) =>
            CadastroUsuarios.Buscar(produto, login) is { } cadastrado
                ? new Usuario { CodigoUsuario = cadastrado.CodigoUsuario, Login = cadastrado.Login }
                : null;
    }
}
