namespace IXTEREN.ApiCommons.Models;

/// <summary>
/// Representa um evento de uso da API consumidora enviado ao IXTEREN.LogApi.
/// </summary>
/// <param name="CorrelationId">Identificador de correlacao do evento.</param>
/// <param name="RuleKey">Regra configurada que autorizou o registro.</param>
/// <param name="Method">Metodo HTTP utilizado.</param>
/// <param name="Endpoint">Endpoint acessado.</param>
/// <param name="StartedAtUtc">Data em UTC de inicio do evento.</param>
/// <param name="CompletedAtUtc">Data em UTC de conclusao do evento.</param>
/// <param name="StatusCode">Status HTTP retornado pela API consumidora.</param>
/// <param name="ProposalNumber">Numero da proposta associado ao evento, quando existir.</param>
/// <param name="UserName">Usuario associado ao evento.</param>
/// <param name="ErrorType">Categoria da falha ocorrida no consumo da API.</param>
/// <param name="ErrorMessage">Mensagem resumida da falha ocorrida no consumo da API.</param>
/// <param name="RequestPayload">Payload da requisicao.</param>
/// <param name="ResponsePayload">Payload da resposta.</param>
internal sealed record LogApiEventRequest(
    Guid CorrelationId,
    string RuleKey,
    string Method,
    string Endpoint,
    DateTimeOffset StartedAtUtc,
    DateTimeOffset? CompletedAtUtc,
    int? StatusCode,
    int? ProposalNumber,
    string? UserName,
    string? ErrorType,
    string? ErrorMessage,
    LogApiEventPayloadRequest? RequestPayload,
    LogApiEventPayloadRequest? ResponsePayload);
