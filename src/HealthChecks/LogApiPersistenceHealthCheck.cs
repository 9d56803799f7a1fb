/*
 * Reports the state of the asynchronous Log API persistence pipeline, meaning the event queue and
 * the persistence processor, both looked up optionally from the service provider. If neither is
 * registered the check is healthy, and if only one is registered it is unhealthy. With both
 * present, their metrics are copied into the result data. The check then looks for a full queue,
 * an open circuit, and a last failure newer than the last success. Any of these makes the result
 * degraded, with a message that lists them; otherwise the result is healthy.
 */
using IXTEREN.Logs.Interfaces;
using IXTEREN.Logs.Models;
using IXTEREN.Logs.Services;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IXTEREN.ApiCommons.HealthChecks;

public sealed class LogApiPersistenceHealthCheck : IHealthCheck
{
    private readonly IServiceProvider? _serviceProvider;

    public LogApiPersistenceHealthCheck(IServiceProvider? serviceProvider = null)
    {
        _serviceProvider = serviceProvider;
    }

    public Task<HealthCheckResult> CheckHealthAsync(
        HealthCheckContext context,
        CancellationToken cancellationToken = default)
    {
        ILogApiEventQueue? queue = _serviceProvider?.GetService(typeof(ILogApiEventQueue))
            as ILogApiEventQueue;
        LogApiPersistenceProcessor? processor = _serviceProvider?.GetService(typeof(LogApiPersistenceProcessor))
            as LogApiPersistenceProcessor;

        // Persistence that was never set up is not treated as a fault.
        if (queue is null && processor is null)
        {
            return Task.FromResult(HealthCheckResult.Healthy(
                "Persistência assíncrona de Log API não registrada."));
        }

        // Half a registration is reported as unhealthy before any metrics are read, so this result
        // carries no data.
        if (queue is null || processor is null)
        {
            return Task.FromResult(HealthCheckResult.Unhealthy(
                "Persistência assíncrona de Log API possui um registro de serviços incompleto."));
        }

        LogApiEventQueueMetrics queueMetrics = queue.GetMetrics();
        LogApiPersistenceMetrics persistenceMetrics = processor.GetMetrics();
        Dictionary<string, object> data = CreateData(queueMetrics, persistenceMetrics);
        List<string> problems = [];

        // A depth equal to the capacity counts as full: depth 1000 with capacity 1000 adds this
        // problem.
        if (queueMetrics.Depth >= queueMetrics.Capacity)
        {
            problems.Add("fila atingiu a capacidade configurada");
        }

        // The circuit counts as open only while its end time lies in the future; an end time in
        // the past is ignored.
        if (persistenceMetrics.CircuitOpenUntilUtc is { } circuitOpenUntilUtc
            && circuitOpenUntilUtc > DateTimeOffset.UtcNow)
        {
            problems.Add("circuito de persistência está aberto");
        }

        // A failure counts only if no success has been recorded or the failure came after the last
        // success. A failure at t=5 after a success at t=3 adds the problem, and a success at t=6
        // clears it.
        if (persistenceMetrics.LastFailureAtUtc is { } lastFailure
            && (persistenceMetrics.LastSuccessAtUtc is null || lastFailure > persistenceMetrics.LastSuccessAtUtc.Value))
        {
            problems.Add("última tentativa de persistência falhou");
        }

        // The problems are joined with commas and the sentence ends with a period. The same data
        // is attached to both the degraded and the healthy result.
        if (problems.Count > 0)
        {
            return Task.FromResult(HealthCheckResult.Degraded(
                "Log API operando em modo degradado: " + string.Join(", ", problems) + '.',
                data: data));
        }

        return Task.FromResult(HealthCheckResult.Healthy(
            "Fila e processador de Log API operacionais.",
            data));
    }

    /// <summary>
    /// Keys are prefixed by their source, queue or persistence. Missing timestamps and failure text
    /// become empty strings, so every key always has a value. Timestamps use the round-trip "O"
    /// format, and the batch duration is given in milliseconds.
    /// </summary>
    private static Dictionary<string, object> CreateData(
        LogApiEventQueueMetrics queue,
        LogApiPersistenceMetrics persistence) => new(StringComparer.Ordinal)
        {
            ["queue.capacity"] = queue.Capacity,
            ["queue.depth"] = queue.Depth,
            ["queue.received"] = queue.Received,
            ["queue.enqueued"] = queue.Enqueued,
            ["queue.dequeued"] = queue.Dequeued,
            ["queue.dropped"] = queue.Dropped,
            ["persistence.batchesPersisted"] = persistence.BatchesPersisted,
            ["persistence.batchesFailed"] = persistence.BatchesFailed,
            ["persistence.exchangesPersisted"] = persistence.ExchangesPersisted,
            ["persistence.exchangesFailed"] = persistence.ExchangesFailed,
            ["persistence.retries"] = persistence.Retries,
            ["persistence.shutdownLosses"] = persistence.ShutdownLosses,
            ["persistence.lastBatchDurationMs"] = persistence.LastBatchDuration.TotalMilliseconds,
            ["persistence.lastSuccessAtUtc"] = persistence.LastSuccessAtUtc?.ToString("O") ?? string.Empty,
            ["persistence.lastFailureAtUtc"] = persistence.LastFailureAtUtc?.ToString("O") ?? string.Empty,
            ["persistence.lastFailure"] = persistence.LastFailure ?? string.Empty,
            ["persistence.circuitOpenUntilUtc"] = persistence.CircuitOpenUntilUtc?.ToString("O") ?? string.Empty,
        };
}
