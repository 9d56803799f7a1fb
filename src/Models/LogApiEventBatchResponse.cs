namespace IXTEREN.ApiCommons.Models
{
    /// <summary>
    /// Representa o resultado de um lote de eventos, com os totais recebidos, persistidos, já existentes,
    /// rejeitados e com falha transitória, além do resultado de cada entrada.
    /// </summary>
    internal sealed record LogApiEventBatchResponse(
        int Received,
        int Persisted,
        int AlreadyExisted,
        int Rejected,
        int TransientFailures,
        IReadOnlyCollection<LogApiEventResult> Results);
}
