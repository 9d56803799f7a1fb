// Stand-in for the IXTEREN.Logs package (not served by any registry): only the members this library calls.
using IXTEREN.Logs.Interfaces;
using Microsoft.Extensions.Hosting;

namespace IXTEREN.Logs.Services;

/// <summary>
/// Roda o processador enquanto a aplicação vive; o que resta na fila ao parar conta como perda.
/// </summary>
public sealed class LogApiPersistenceHostedService(LogApiPersistenceProcessor processor, ILogApiEventQueue queue) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            await processor.RunAsync(stoppingToken);
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
        }
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        await base.StopAsync(cancellationToken);
        processor.RecordShutdownLosses(queue.GetMetrics().Depth);
    }
}
