/*
 * Tests of API exchange logging: capture of outbound calls by configured rules, the configuration
 * health check, and the queue-and-retry persistence path. The capture tests run the example app
 * against the echo fixture with a snapshot folder holding one rule that is either enabled or
 * disabled. They poll /hc until the persistence counters catch up, then compare the log file. The
 * persistence tests build a bare service collection with a sink that fails a set number of times
 * and drive batches by hand. The health check data shows how retries, dropped items and the
 * circuit breaker are counted.
 */
using System.Net;
using System.Text.Json;
using IXTEREN.ApiCommons.HealthChecks;
using IXTEREN.ApiCommons.Helpers;
using IXTEREN.Logs.Interfaces;
using IXTEREN.Logs.Models;
using IXTEREN.Logs.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Xunit;

namespace IXTEREN.ApiCommons.Tests;

public class LogApiTests(EcoFixture eco) : IClassFixture<EcoFixture>
{
    /// <summary>
    /// Writes one snapshot file for application "exemplo" with a single rule; the rule name and its
    /// enabled flag decide whether the example's outbound call is captured.
    /// </summary>
    private static string PastaComSnapshot(bool habilitada, string regra = "consulta-externa")
    {
        var pasta = Directory.CreateTempSubdirectory("snapshots-").FullName;
        File.WriteAllText(Path.Combine(pasta, "exemplo.json"), JsonSerializer.Serialize(new LogApiConfigurationSnapshot(
            "exemplo", "2", DateTimeOffset.UtcNow, [new LogApiConfigurationRule("exemplo", regra, habilitada)])));
        return pasta;
    }

    /// <summary>
    /// Calls /hc without the Sistema header and picks the entry by name; Single throws if the entry
    /// is missing or repeated.
    /// </summary>
    private static async Task<JsonElement> EntradaHcAsync(ExemploFactory exemplo, string nome) =>
        (await (await exemplo.Cliente(null).GetAsync("/hc")).JsonAsync()).GetProperty("entries").EnumerateArray()
            .Single(entrada => entrada.GetProperty("name").GetString() == nome);

    [Theory]
    [InlineData(true, 2)]
    [InlineData(false, 0)]
    public async Task Captura_SoARegraHabilitadaChegaAoGravaLogPelaFila(bool habilitada, int capturadas)
    {
        // UrlExterna points at the echo fixture's path that answers 200, so each "/externo" call
        // makes one outbound request.
        await using var exemplo = new ExemploFactory("UrlExterna=" + eco.Url + "/eco/200", "LogApiConfiguration:SnapshotCacheDirectory=" + PastaComSnapshot(habilitada));
        var cliente = exemplo.Cliente();

        await cliente.GetAsync("/externo/55");
        await cliente.GetAsync("/externo/56");
        JsonElement dados;
        // Persistence runs in the background from the queue, so the test polls the health data for
        // up to ten seconds; with 0 expected captures the loop exits after the first read.
        var limite = DateTime.UtcNow.AddSeconds(10);
        do
        {
            dados = (await EntradaHcAsync(exemplo, "LogApiPersistence")).GetProperty("data");
        } while (dados.GetProperty("persistence.exchangesPersisted").GetInt32() < capturadas && DateTime.UtcNow < limite);

        Assert.Equal((capturadas, capturadas), (dados.GetProperty("queue.received").GetInt32(), dados.GetProperty("persistence.exchangesPersisted").GetInt32()));
        var registros = exemplo.RegistrosGravaLog().Select(registro => registro.GetProperty("Registro")).ToArray();
        // The two caller-info records appear whether or not the rule is enabled, so they come from
        // the request logging, not from the capture queue.
        Assert.Equal(2, registros.Count(registro => registro.TryGetProperty("CallerInfo", out var chamador) && chamador.GetString() == "consulta-externa"));
        var daFila = registros.Where(registro => registro.TryGetProperty("Url", out var url) && url.GetString() == eco.Url + "/eco/200").ToArray();
        // Each captured exchange yields two records with the echo URL, so 2 captures give 4
        // records and 0 give none.
        Assert.Equal(capturadas * 2, daFila.Length);
        // With 2 captures the sequence is 55, 55, 56, 56 repeated once; with 0 it is repeated zero
        // times and the expected list is empty.
        Assert.Equal(Enumerable.Repeat(new[] { 55, 55, 56, 56 }, capturadas / 2).SelectMany(numero => numero), daFila.Select(registro => registro.GetProperty("NumeroProposta").GetInt32()).Order());
    }

    [Theory]
    [InlineData("LogApiConfiguration:Enabled=false", "Healthy", "desabilitada")]
    [InlineData("", "Healthy", "aplicada e atual")]
    [InlineData("sem-snapshot", "Unhealthy", "nunca aplicada")]
    [InlineData("outra-regra", "Degraded", "regras ausentes consulta-externa")]
    public async Task ConfiguracaoHc_MostraOEstadoDosSnapshotsEOCatalogo(string caso, string status, string descricao)
    {
        // Maps each case to one setting: an empty snapshot folder, a snapshot whose only rule has
        // another name, or the case text itself (a disable flag, or "" for defaults).
        var setting = caso switch
        {
            "sem-snapshot" => "LogApiConfiguration:SnapshotCacheDirectory=" + Directory.CreateTempSubdirectory("vazia-").FullName,
            "outra-regra" => "LogApiConfiguration:SnapshotCacheDirectory=" + PastaComSnapshot(true, "outra"),
            _ => caso
        };
        await using var exemplo = new ExemploFactory(setting == "" ? [] : [setting]);

        var entrada = await EntradaHcAsync(exemplo, "LogApiConfiguration");

        Assert.Equal(status, entrada.GetProperty("status").GetString());
        Assert.Contains(descricao, entrada.GetProperty("description").GetString());
        // Only the default setup is expected to apply the catalog, so the catalog data is checked
        // in that case alone.
        if (caso == "")
        {
            var dados = entrada.GetProperty("data");
            Assert.Equal(("exemplo", "Wallet", 1, 1, 0, "consulta-externa"), (dados.GetProperty("catalog.application").GetString(), dados.GetProperty("catalog.system").GetString(),
                dados.GetProperty("catalog.declared").GetInt32(), dados.GetProperty("catalog.applicable").GetInt32(), dados.GetProperty("catalog.legacy").GetInt32(), dados.GetProperty("catalog.rules").GetString()));
        }
    }

    /// <summary>
    /// Fails with the given exceptions in order, one per call, then succeeds on every later call.
    /// </summary>
    private sealed class DestinoDeTeste(params Exception[] falhas) : ILogApiExchangeSink
    {
        private int _chamadas;

        public Task PersistAsync(IReadOnlyList<LogApiExchange> exchanges, CancellationToken cancellationToken) =>
            _chamadas < falhas.Length ? Task.FromException(falhas[_chamadas++]) : Task.CompletedTask;
    }

    private static readonly LogApiExchange Troca = new("regra", 1, null, "GET", "http://127.0.0.1/x", null, 200, "{}", DateTimeOffset.UtcNow, DateTimeOffset.UtcNow);

    /// <summary>
    /// Capacity 2 lets the full-queue test overflow with three items; zero delay keeps retries
    /// instant, and a threshold of 2 opens the circuit after two failed batches.
    /// </summary>
    private static ServiceProvider Persistencia(params Exception[] falhas) => new ServiceCollection()
        .AddSingleton<ILogApiExchangeSink>(new DestinoDeTeste(falhas))
        .AddLogApiPersistence(fila => fila.Capacity = 2, persistencia =>
        {
            persistencia.RetryDelay = TimeSpan.Zero;
            persistencia.MaxRetries = 1;
            persistencia.CircuitBreakerThreshold = 2;
        })
        .BuildServiceProvider();

    private static Task<HealthCheckResult> Saude(IServiceProvider servicos) =>
        new LogApiPersistenceHealthCheck(servicos).CheckHealthAsync(new HealthCheckContext());

    [Fact]
    public async Task Persistencia_FalhaTransitoriaERepetidaEPersistente_Degrada()
    {
        // One network failure followed by success: the retry persists the exchange, so health
        // stays Healthy with retries 1 and persisted 1.
        var transitoria = Persistencia(new HttpRequestException("rede"));
        // Every call fails here, so each batch below fails.
        var persistente = Persistencia(new InvalidOperationException("banco"), new InvalidOperationException("banco"), new InvalidOperationException("banco"));

        transitoria.GetRequiredService<ILogApiEventQueue>().TryEnqueue(Troca);
        var gravadas = await transitoria.GetRequiredService<LogApiPersistenceProcessor>().ProcessBatchAsync(CancellationToken.None);
        var filaPersistente = persistente.GetRequiredService<ILogApiEventQueue>();
        var processador = persistente.GetRequiredService<LogApiPersistenceProcessor>();
        filaPersistente.TryEnqueue(Troca);
        await processador.ProcessBatchAsync(CancellationToken.None);
        // Read after the first failed batch: Degraded, with the last exception message kept in the
        // data.
        var aposFalha = await Saude(persistente);
        filaPersistente.TryEnqueue(Troca);
        await processador.ProcessBatchAsync(CancellationToken.None);
        filaPersistente.TryEnqueue(Troca);
        // The two earlier failed batches reached the threshold of 2, so this batch returns 0 and
        // the exchange stays queued, which the depth of 1 shows.
        var comCircuitoAberto = await processador.ProcessBatchAsync(CancellationToken.None);
        var aposCircuito = await Saude(persistente);

        Assert.Equal(1, gravadas);
        var saudeTransitoria = await Saude(transitoria);
        Assert.Equal((HealthStatus.Healthy, 1L, 1L), (saudeTransitoria.Status, (long)saudeTransitoria.Data["persistence.retries"], (long)saudeTransitoria.Data["persistence.exchangesPersisted"]));
        Assert.Equal(HealthStatus.Degraded, aposFalha.Status);
        Assert.Equal("banco", aposFalha.Data["persistence.lastFailure"]);
        Assert.Equal(0, comCircuitoAberto);
        Assert.Contains("circuito de persistência está aberto", aposCircuito.Description);
        Assert.Equal((2L, 1), ((long)aposCircuito.Data["persistence.batchesFailed"], (int)aposCircuito.Data["queue.depth"]));
    }

    [Fact]
    public async Task Persistencia_FilaCheiaDescartaEDegrada()
    {
        var servicos = Persistencia();
        var fila = servicos.GetRequiredService<ILogApiEventQueue>();

        // The third enqueue exceeds capacity 2 and is refused; the received counter still counts
        // it, so received is 3 and dropped is 1.
        var aceitas = Enumerable.Range(0, 3).Count(_ => fila.TryEnqueue(Troca));
        var saude = await Saude(servicos);

        Assert.Equal(2, aceitas);
        Assert.Equal(HealthStatus.Degraded, saude.Status);
        Assert.Contains("fila atingiu a capacidade configurada", saude.Description);
        Assert.Equal((3L, 1L), ((long)saude.Data["queue.received"], (long)saude.Data["queue.dropped"]));
    }

    [Fact]
    public async Task Persistencia_SemRegistroESaudavelERegistroIncompletoNao()
    {
        // With no persistence services registered the check reports Healthy; a queue registered
        // without the rest of persistence is reported as Unhealthy.
        var semRegistro = await Saude(new ServiceCollection().BuildServiceProvider());
        var incompleto = await Saude(new ServiceCollection().AddSingleton<ILogApiEventQueue>(new LogApiEventQueue(new LogApiEventQueueOptions())).BuildServiceProvider());

        Assert.Equal(HealthStatus.Healthy, semRegistro.Status);
        Assert.Equal(HealthStatus.Unhealthy, incompleto.Status);
    }
}
