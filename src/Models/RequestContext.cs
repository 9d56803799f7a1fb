namespace IXTEREN.ApiCommons.Models
{
    /// <summary>
    /// Contexto de requisição que pode ser utilizado para passar informações adicionais em logs
    /// </summary>
    public class RequestContext
    {
        /// <summary>
        /// informações de dinâmicas do procedimentos que chamou a requisição http
        /// Ex: "TFN_TituloPK"
        /// </summary>
        public string? CallerInfo { get; set; }

        /// <summary>
        /// Número da proposta contratual do título
        /// </summary>
        public int? NumeroProposta { get; set; }

        /// <summary>
        /// Usuário do sistema que chamou a operação
        /// </summary>
        public string? Usuario { get; set; }
    }
}
