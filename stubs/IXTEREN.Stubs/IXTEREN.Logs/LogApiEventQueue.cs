// Stand-in for the IXTEREN.Logs package (not served by any registry): only the members this library calls.
using System.Threading.Channels;
using IXTEREN.Logs.Interfaces;
using IXTEREN.Logs.Models;

namespace IXTEREN.Logs.Services;

/// <summary>
/// Fila limitada em memória; quando cheia, a troca nova é descartada e contada.
/// </summary>
public sealed class LogApiEventQueue : ILogApiEventQueue
{
    private readonly Channel<LogApiExchange> _canal;
    private readonly int _capacidade;
    private long _recebidas;
    private long _enfileiradas;
    private long _retiradas;
    private long _descartadas;

    public LogApiEventQueue(LogApiEventQueueOptions options)
    {
        _capacidade = options.Capacity;
        _canal = Channel.CreateBounded<LogApiExchange>(new BoundedChannelOptions(_capacidade) { FullMode = BoundedChannelFullMode.Wait });
    }

    public bool TryEnqueue(LogApiExchange exchange)
    {
        Interlocked.Increment(ref _recebidas);
        var enfileirada = _canal.Writer.TryWrite(exchange);
        Interlocked.Increment(ref enfileirada ? ref _enfileiradas : ref _descartadas);
        return enfileirada;
    }

    public bool TryDequeue(out LogApiExchange exchange)
    {
        if (!_canal.Reader.TryRead(out exchange!))
        {
            return false;
        }

        Interlocked.Increment(ref _retiradas);
        return true;
    }

    public ValueTask<bool> WaitToReadAsync(CancellationToken cancellationToken) => _canal.Reader.WaitToReadAsync(cancellationToken);

    public LogApiEventQueueMetrics GetMetrics() => new(
        _capacidade,
        _canal.Reader.Count,
        Interlocked.Read(ref _recebidas),
        Interlocked.Read(ref _enfileiradas),
        Interlocked.Read(ref _retiradas),
        Interlocked.Read(ref _descartadas));
}
