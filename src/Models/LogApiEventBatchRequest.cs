namespace IXTEREN.ApiCommons.Models;

/// <summary>
/// Representa o lote enviado pela API consumidora ao IXTEREN.LogApi.
/// </summary>
/// <param name="ApplicationId">Identificador da API consumidora.</param>
/// <param name="Scope">Escopo logico que agrupa a API consumidora.</param>
/// <param name="Events">Eventos do lote de uso da API.</param>
internal sealed record LogApiEventBatchRequest(
    string ApplicationId,
    string Scope,
    IReadOnlyCollection<LogApiEventRequest> Events);
