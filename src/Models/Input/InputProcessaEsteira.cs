namespace IXTEREN.ApiCommons.Models.Input
{
    /// <summary>
    /// Parâmetros de entrada para processamento de operações de esteira.
    /// </summary>
    [Serializable]
    public sealed class InputProcessaEsteira
    {
        /// <summary>
        /// Número da proposta para qual o processamento da esteira será executado.
        /// </summary>
        public int NumeroProposta { get; set; }

        /// <summary>
        /// Código do usuário que está a executar o processamento.
        /// </summary>
        public int CodigoUsuario { get; set; }
    }

    /// <summary>
    /// Métodos de extensão para a classe <see cref="InputProcessaEsteira"/>.
    /// </summary>
    public static class InputProcessaEsteiraExtensions
    {
        /// <summary>
        /// Método para verificar se a instância do objeto <see cref="InputProcessaEsteira"/> é valida em termos de preenchimento.<br />
        /// Caso não seja - uma exceção é lançada.
        /// </summary>
        /// <param name="input">A instância do objeto <see cref="InputProcessaEsteira"/> a ser verificado.</param>
        /// <exception cref="ArgumentNullException">Quando a instância do objeto <see cref="InputProcessaEsteira"/> é nula.</exception>
        /// <exception cref="ArgumentException">Quando algum parâmetro (de preenchimento obrigatório) de <see cref="InputProcessaEsteira"/> não é preenchido.</exception>
        public static void ThrowsIfInvalid(this InputProcessaEsteira input)
        {
            // A null input fails here first, before any field is read.
            ArgumentNullException.ThrowIfNull(input, nameof(input));

            // Zero counts as unfilled because it is the int default left by deserialization when a
            // field is absent. Negative values pass this check.
            if (input.NumeroProposta == 0 || input.CodigoUsuario == 0)
            {
                // One shared message covers both fields, so it does not say which one was zero.
                throw new ArgumentException("Número da proposta e código do usuário são de preenchimento obrigatório.");
            }
        }
    }
}
