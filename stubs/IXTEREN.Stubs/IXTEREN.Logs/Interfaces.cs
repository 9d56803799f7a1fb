// Stand-in for the IXTEREN.Logs package (not served by any registry): only the members this library calls.
using IXTEREN.Logs.Models;

namespace IXTEREN.Logs.Interfaces;

/// <summary>
/// Estado das regras de Log API publicado pelo plano de controle.
/// </summary>
public interface ILogApiRuleStateProvider
{
    bool IsRuleEnabled(string ruleKey);

    /// <summary>
    /// Nulo, ou sem Snapshot, quando o escopo nunca teve configuração aplicada.
    /// </summary>
    LogApiConfigurationStatus? GetStatus(string scope);
}

public interface ILogApiEventQueue
{
    /// <summary>
    /// Falso, e a troca é descartada, quando a fila está cheia.
    /// </summary>
    bool TryEnqueue(LogApiExchange exchange);

    bool TryDequeue(out LogApiExchange exchange);

    ValueTask<bool> WaitToReadAsync(CancellationToken cancellationToken);

    LogApiEventQueueMetrics GetMetrics();
}

public interface ILogApiExchangeSink
{
    Task PersistAsync(IReadOnlyList<LogApiExchange> exchanges, CancellationToken cancellationToken);
}

public interface ILogApiTransientFailureDetector
{
    bool IsTransient(Exception exception);
}

public interface ILogApiApplicationContext
{
    string ApplicationId { get; }
    string SystemName { get; }
}

public interface ILogApiRuleApplicabilityEvaluator
{
    bool IsApplicable(LogApiRule rule, ILogApiApplicationContext context);
}
