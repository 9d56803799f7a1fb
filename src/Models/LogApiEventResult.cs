namespace IXTEREN.ApiCommons.Models
{
    /// <summary>
    /// Representa o estado de uma entrada individual no lote, identificada pelo seu CorrelationId.
    /// </summary>
    internal sealed record LogApiEventResult(Guid CorrelationId, LogApiEventStatus Status, long? EventId, string? Message);
}
