// Stand-in for the IXTEREN.Logs package (not served by any registry): only the members this library calls.
namespace IXTEREN.Logs.Models;

public enum LogApiHealthStatus
{
    Healthy,
    Degraded,
    Unhealthy
}

public sealed record LogApiHealthResult(LogApiHealthStatus Status, string Description, IReadOnlyDictionary<string, object> Data);

public sealed class LogApiEventQueueOptions
{
    public int Capacity { get; set; } = 1000;
}

public sealed class LogApiPersistenceOptions
{
    public int BatchSize { get; set; } = 50;
    public int MaxRetries { get; set; } = 3;
    public TimeSpan RetryDelay { get; set; } = TimeSpan.FromMilliseconds(200);
    /// <summary>
    /// Lotes seguidos com falha que abrem o circuito por CircuitBreakDuration.
    /// </summary>
    public int CircuitBreakerThreshold { get; set; } = 5;
    public TimeSpan CircuitBreakDuration { get; set; } = TimeSpan.FromSeconds(30);
}

public sealed record LogApiEventQueueMetrics(int Capacity, int Depth, long Received, long Enqueued, long Dequeued, long Dropped);

public sealed record LogApiPersistenceMetrics(
    long BatchesPersisted,
    long BatchesFailed,
    long ExchangesPersisted,
    long ExchangesFailed,
    long Retries,
    long ShutdownLosses,
    TimeSpan LastBatchDuration,
    DateTimeOffset? LastSuccessAtUtc,
    DateTimeOffset? LastFailureAtUtc,
    string? LastFailure,
    DateTimeOffset? CircuitOpenUntilUtc);

/// <summary>
/// Regra que autoriza a captura da chamada, com a proposta e o usuário que a originaram.
/// </summary>
public sealed record LogApiOutgoingRequestContext(string RuleKey, int? NumeroProposta, string? Usuario);

/// <summary>
/// Uma requisição de saída e a sua resposta.
/// </summary>
public sealed record LogApiExchange(
    string RuleKey,
    int? NumeroProposta,
    string? Usuario,
    string Method,
    string Url,
    string? RequestBody,
    int StatusCode,
    string? ResponseBody,
    DateTimeOffset StartedAtUtc,
    DateTimeOffset CompletedAtUtc);

public sealed record LogApiConfigurationRule(string ApplicationId, string RuleKey, bool Enabled);

/// <summary>
/// Configuração publicada para um escopo.
/// </summary>
public sealed record LogApiConfigurationSnapshot(string Scope, string Version, DateTimeOffset GeneratedAtUtc, IReadOnlyList<LogApiConfigurationRule> Rules);

/// <summary>
/// O snapshot aplicado num escopo, quando foi aplicado e a última falha ao atualizá-lo.
/// </summary>
public sealed record LogApiConfigurationStatus(string Scope, LogApiConfigurationSnapshot? Snapshot, DateTimeOffset? AppliedAtUtc, string? LastFailure);

/// <summary>
/// Regra declarada pela aplicação; sem sistemas, é uma regra legada que vale para todos.
/// </summary>
public sealed record LogApiRule(string Key, IReadOnlyList<string> Sistemas);

public sealed record LogApiRuleApplicabilityResult(IReadOnlyList<LogApiRule> ApplicableRules, int LegacyRuleCount);
