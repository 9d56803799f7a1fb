// Stand-in for the IXTEREN.Logs package (not served by any registry): only the members this library calls.
using System.Diagnostics;
using IXTEREN.Logs.Interfaces;
using IXTEREN.Logs.Models;

namespace IXTEREN.Logs.Services;

/// <summary>
/// Retira as trocas da fila em lotes e as entrega ao destino. Falhas transitórias são repetidas até
/// MaxRetries vezes; lotes seguidos com falha abrem o circuito, e enquanto ele está aberto nada é retirado.
/// </summary>
public sealed class LogApiPersistenceProcessor(
    ILogApiEventQueue queue,
    ILogApiExchangeSink sink,
    ILogApiTransientFailureDetector transientFailureDetector,
    LogApiPersistenceOptions options)
{
    private readonly object _trava = new();
    private long _lotesPersistidos;
    private long _lotesComFalha;
    private long _trocasPersistidas;
    private long _trocasComFalha;
    private long _repeticoes;
    private long _perdasNoEncerramento;
    private TimeSpan _duracaoUltimoLote;
    private DateTimeOffset? _ultimoSucesso;
    private DateTimeOffset? _ultimaFalhaEm;
    private string? _ultimaFalha;
    private DateTimeOffset? _circuitoAbertoAte;
    private int _falhasSeguidas;

    public LogApiPersistenceMetrics GetMetrics()
    {
        lock (_trava)
        {
            return new(_lotesPersistidos, _lotesComFalha, _trocasPersistidas, _trocasComFalha, _repeticoes, _perdasNoEncerramento,
                _duracaoUltimoLote, _ultimoSucesso, _ultimaFalhaEm, _ultimaFalha, _circuitoAbertoAte);
        }
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        while (await queue.WaitToReadAsync(cancellationToken))
        {
            var espera = CircuitoAbertoAte() - DateTimeOffset.UtcNow;
            if (espera > TimeSpan.Zero)
            {
                await Task.Delay(espera, cancellationToken);
            }

            await ProcessBatchAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Processa um lote e devolve quantas trocas foram persistidas; com o circuito aberto, devolve 0
    /// sem retirar nada da fila.
    /// </summary>
    public async Task<int> ProcessBatchAsync(CancellationToken cancellationToken)
    {
        if (CircuitoAbertoAte() > DateTimeOffset.UtcNow)
        {
            return 0;
        }

        var lote = new List<LogApiExchange>();
        while (lote.Count < options.BatchSize && queue.TryDequeue(out var troca))
        {
            lote.Add(troca);
        }

        if (lote.Count == 0)
        {
            return 0;
        }

        var inicio = Stopwatch.GetTimestamp();
        for (var tentativa = 0; ; tentativa++)
        {
            try
            {
                await sink.PersistAsync(lote, cancellationToken);
                lock (_trava)
                {
                    _lotesPersistidos++;
                    _trocasPersistidas += lote.Count;
                    _ultimoSucesso = DateTimeOffset.UtcNow;
                    _duracaoUltimoLote = Stopwatch.GetElapsedTime(inicio);
                    _falhasSeguidas = 0;
                }
                return lote.Count;
            }
            catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
            {
                if (tentativa < options.MaxRetries && transientFailureDetector.IsTransient(ex))
                {
                    Interlocked.Increment(ref _repeticoes);
                    await Task.Delay(options.RetryDelay, cancellationToken);
                    continue;
                }

                lock (_trava)
                {
                    _lotesComFalha++;
                    _trocasComFalha += lote.Count;
                    _ultimaFalhaEm = DateTimeOffset.UtcNow;
                    _ultimaFalha = ex.Message;
                    _duracaoUltimoLote = Stopwatch.GetElapsedTime(inicio);
                    if (++_falhasSeguidas >= options.CircuitBreakerThreshold)
                    {
                        _circuitoAbertoAte = _ultimaFalhaEm + options.CircuitBreakDuration;
                    }
                }
                return 0;
            }
        }
    }

    public void RecordShutdownLosses(int perdas)
    {
        lock (_trava)
        {
            _perdasNoEncerramento += perdas;
        }
    }

    private DateTimeOffset CircuitoAbertoAte()
    {
        lock (_trava)
        {
            return _circuitoAbertoAte ?? DateTimeOffset.MinValue;
        }
    }
}
