/*
 * Carries the outcome of a pipeline processing step: a success flag, an error message with
 * details, and the next action to take. Instances come from either constructor or the two static
 * factories.
 */
using JD.BPOPadrao.DML.Tipos;

namespace IXTEREN.ApiCommons.Models.Output
{
    [Serializable]
    public class OutputProcessaEsteira
    {
        public bool Sucesso { get; set; }

        public string? MensagemErro { get; set; }
        public List<string>? DetalhesErro { get; set; }

        public TipoAcaoProcessoEsteira TipoAcaoProcessoEsteira { get; set; }
        public OutputProcessaEsteira() { }
        /// <summary>
        /// Sucesso keeps its default false, and the details array is copied into a new list, so a
        /// call with no details gives an empty list, not null.
        /// </summary>
        public OutputProcessaEsteira(string mensagemErro, params string[] detalhesErro)
        {
            MensagemErro = mensagemErro;
            DetalhesErro = [.. detalhesErro];
            TipoAcaoProcessoEsteira = TipoAcaoProcessoEsteira.PararFluxo;
        }

        /// <summary>
        /// Each access builds a new instance, so changing the returned object affects no other
        /// caller.
        /// </summary>
        public static OutputProcessaEsteira SeguirEsteira => new()
        {
            Sucesso = true,
            TipoAcaoProcessoEsteira = TipoAcaoProcessoEsteira.EstagiarEProcessarSucesso,
        };

        public static OutputProcessaEsteira PararEsteira(string mensagemErro, params string[] detalhesErro) => new()
        {
            Sucesso = false,
            MensagemErro = mensagemErro,
            DetalhesErro = [.. detalhesErro],
        };
    }
}
