/*
 * Tests of the GED service in two modes. In remote mode, the example app calls a separate GED API
 * that runs on a local port. In local mode, it writes proposal files to a disk folder and records
 * them in the proposal service. GedFixture starts the GED API once per test class and builds an
 * ExemploFactory whose UrlApiGed and ApiKeyGed point at it. Later tests either go through the
 * example's HTTP routes or resolve IGedService from a fresh scope. Some construct GedService
 * directly with chosen settings to reach the construction-time checks.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using IXTEREN.ApiCommons.Models.Configuration;
using IXTEREN.ApiCommons.Services;
using IXTEREN.Padrao;
using IXTEREN.Padrao.Interfaces;
using IXTEREN.Padrao.Tipos;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;
using IAppSettings = IXTEREN.ApiCommons.Models.Configuration.IAppSettings;
using InternalServerErrorException = IXTEREN.ApiCommons.Models.Exception.InternalServerErrorException;

#pragma warning disable CS0618 // os métodos locais do GedService são obsoletos e ainda usados

namespace IXTEREN.ApiCommons.Tests;

/// <summary>
/// O stand-in do GED em 127.0.0.1 e o exemplo apontando para ele.
/// </summary>
public sealed class GedFixture : IAsyncLifetime
{
    private WebApplication _ged = null!;
    public ExemploFactory Exemplo { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        // The GED API gets its own temporary documents folder and the key "chave-teste"; the same
        // key is passed to the example below, so its requests are accepted.
        _ged = GedApi.Program.Criar(["--PastaDocumentos", Directory.CreateTempSubdirectory("ged-").FullName, "--ApiKey", "chave-teste"]);
        var url = await ServidorLocal.IniciarAsync(_ged);
        Exemplo = new ExemploFactory("UrlApiGed=" + url, "ApiKeyGed=chave-teste");
    }

    public async Task DisposeAsync()
    {
        // The example app is disposed before the GED API it calls.
        await Exemplo.DisposeAsync();
        await _ged.DisposeAsync();
    }
}

public enum TipoDocumentoTeste
{
    Selfie = 7
}

public class GedTests(GedFixture fixture) : IClassFixture<GedFixture>
{
    private readonly ExemploFactory _exemplo = fixture.Exemplo;

    /// <summary>
    /// Each call creates a new scope, so scoped services resolved in one test are not shared with
    /// another.
    /// </summary>
    private IServiceProvider Servicos() => _exemplo.Services.CreateScope().ServiceProvider;

    [Fact]
    public async Task GedRemoto_SalvaBaixaTodosDeletaEVerificaSaude()
    {
        var cliente = _exemplo.Cliente();
        foreach (var nome in new[] { "rg.txt", "cpf.pdf" })
        {
            var salvo = await cliente.PostAsJsonAsync("/ged", new GEDRequest { NumeroProposta = 123, NomeArquivo = nome, ArquivoBase64 = Convert.ToBase64String("conteudo"u8) });
            Assert.True((await salvo.JsonAsync()).GetProperty("sucesso").GetBoolean());
        }
        var ged = Servicos().GetRequiredService<IGedService>();

        var baixado = await (await cliente.GetAsync("/ged/123/rg.txt")).Content.ReadFromJsonAsync<ArquivoResponse>();
        // Both files were saved under proposal 123 through the route, so the archive returned here
        // is expected to contain both entries.
        var todos = await ged.DownloadTodosDocumentosAsync(1, new GEDRequest { NumeroProposta = 123 });
        var deletado = await ged.DeletarDocumentoAsync(1, new GEDRequest { NumeroProposta = 123, NomeArquivo = "cpf.pdf" });
        var ausente = await Assert.ThrowsAsync<ApiException>(() => ged.DownloadDocumentoAsync(1, new GEDRequest { NumeroProposta = 123, NomeArquivo = "cpf.pdf" }));
        // The same file asked for with sistema 2 instead of 1 is not found, so the GED separates
        // documents by sistema and returns 404 rather than another system's file.
        var deOutroSistema = await Assert.ThrowsAsync<ApiException>(() => ged.DownloadDocumentoAsync(2, new GEDRequest { NumeroProposta = 123, NomeArquivo = "rg.txt" }));
        var saude = await ged.HealthCheckAsync();

        Assert.Equal(("text/plain", "conteudo"), (baixado!.MimeType, System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(baixado.ArquivoBase64))));
        using var zip = new ZipArchive(new MemoryStream(Convert.FromBase64String(todos.ArquivoBase64)));
        // Sorted before comparing, so the assertion does not depend on the order of the entries
        // inside the zip.
        Assert.Equal(["cpf.pdf", "rg.txt"], zip.Entries.Select(entrada => entrada.FullName).Order());
        Assert.True(deletado.Sucesso);
        Assert.Equal((404, 404), (ausente.StatusCode, deOutroSistema.StatusCode));
        Assert.Equal("Healthy", saude.Status);
    }

    [Fact]
    public async Task GedRemoto_ChaveErradaOuUrlAusente()
    {
        var settings = (BaseAppSettings)Servicos().GetRequiredService<IAppSettings>();
        var servicos = new ServiceCollection().AddHttpClient().BuildServiceProvider();
        // Builds GedService outside DI with only the URL and key set, so each call can try a
        // different key or URL against the running GED API.
        GedService Ged(string url, string chave) => new(NullLogger<GedService>.Instance,
            new BaseAppSettings { UrlApiGed = url, ApiKeyGed = chave }, servicos, servicos.GetRequiredService<IHttpClientFactory>());

        // A wrong key is rejected by the GED API with 401; the response text returned in the
        // exception names the x-api-key header.
        var recusado = await Assert.ThrowsAsync<ApiException>(() => Ged(settings.UrlApiGed, "errada").SalvarDocumentoAsync(1, new GEDRequest { NumeroProposta = 1, NomeArquivo = "a.txt" }));

        Assert.Equal(401, recusado.StatusCode);
        Assert.Contains("x-api-key", recusado.Response);
        // An empty UrlApiGed fails as soon as the service is built, before any request.
        Assert.Throws<InvalidOperationException>(() => Ged("", "chave"));
    }

    [Fact]
    public void GedLocal_AnexaUmaVezLeEBarraNomeForaDaPasta()
    {
        var servicos = Servicos();
        var ged = servicos.GetRequiredService<IGedService>();
        var propostas = (PropostaService)servicos.GetRequiredService<IPropostaService>();
        var pasta = servicos.GetRequiredService<IAppSettings>().DiretorioGED;

        // The first attach takes base64 text and the second takes raw bytes under the same
        // proposal and name; only the first is kept.
        ged.AnexarDocumentoProposta(7, Convert.ToBase64String("primeiro"u8), "contrato.pdf", TipoDocumento.Contrato, 3);
        ged.AnexarDocumentoProposta(7, "segundo"u8.ToArray(), "contrato.pdf", TipoDocumento.Outros, 3);
        var lido = ged.TryGetDocumentoProposta(propostas.Documentos.Single(), out var mimeType, out var base64);
        var naoExiste = ged.TryGetDocumentoProposta(new DocumentoProposta(7, "outro.pdf", TipoDocumento.Outros, "pdf", 0, 3), out _, out _);

        Assert.Equal("primeiro", File.ReadAllText(Path.Combine(pasta, "7", "contrato.pdf")));
        // The duplicate attach did not replace the record: type stays Contrato, and 8 is the byte
        // length of "primeiro"; the last value 3 is the one passed to both calls.
        Assert.Equal(new DocumentoProposta(7, "contrato.pdf", TipoDocumento.Contrato, "pdf", 8, 3), propostas.Documentos.Single());
        Assert.True(lido);
        Assert.Equal(("application/pdf", Convert.ToBase64String("primeiro"u8)), (mimeType, base64));
        Assert.False(naoExiste);
        // A name that climbs out of the proposal folder with "../" is rejected with
        // ArgumentException, and no second record is added.
        Assert.Throws<ArgumentException>(() => ged.AnexarDocumentoProposta(7, "x"u8.ToArray(), "../8/fora.pdf", TipoDocumento.Outros, 3));
        Assert.Single(propostas.Documentos);
    }

    [Fact]
    public void GedGenerico_AnexaComOTipoDaAplicacaoEExigeDiretorio()
    {
        var pasta = Directory.CreateTempSubdirectory("ged-generico-").FullName;
        var propostas = new PropostaService();
        // Each call builds a new service over the same PropostaService, so the duplicate check in
        // the second attach sees the record written by the first instance.
        GedService<TipoDocumentoTeste> Ged(string diretorio) => new(NullLogger<GedService<TipoDocumentoTeste>>.Instance,
            Options.Create<IAppSettings>(new BaseAppSettings { DiretorioGED = diretorio }), propostas);

        Ged(pasta).AnexarDocumentoProposta(9, "foto"u8.ToArray(), "selfie.jpg", TipoDocumentoTeste.Selfie, 4, pFormato: "jpg");
        Ged(pasta).AnexarDocumentoProposta(9, "outra"u8.ToArray(), "selfie.jpg", TipoDocumentoTeste.Selfie, 4, pFormato: "jpg");

        Assert.Equal("foto", File.ReadAllText(Path.Combine(pasta, "9", "selfie.jpg")));
        // The record keeps the application's own enum type; the first 4 is the byte length of
        // "foto" and the second is the value passed in the call.
        Assert.Equal(new DocumentoProposta(9, "selfie.jpg", TipoDocumentoTeste.Selfie, "jpg", 4, 4), propostas.Documentos.Single());
        // With an empty DiretorioGED the attach throws InternalServerErrorException instead of
        // writing anywhere.
        Assert.Throws<InternalServerErrorException>(() => Ged("").AnexarDocumentoProposta(9, "eA==", "a.jpg", TipoDocumentoTeste.Selfie, 4));
    }
}
