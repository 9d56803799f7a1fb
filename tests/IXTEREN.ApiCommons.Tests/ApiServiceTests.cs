using System.Net;
using System.Text.Json;
using FluentValidation;
using IXTEREN.ApiCommons.Services;
using IXTEREN.Padrao;
using IXTEREN.Padrao.Exceptions;
using IXTEREN.Padrao.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace IXTEREN.ApiCommons.Tests;

/// <summary>
/// Servidor em 127.0.0.1: /eco/{status} devolve o método, o corpo e o tipo recebidos; /vazio/{status} sem
/// corpo; /texto/{status} um texto que não é JSON.
/// </summary>
public sealed class EcoFixture : IAsyncLifetime
{
    private WebApplication _app = null!;
    public string Url { get; private set; } = string.Empty;

    public async Task InitializeAsync()
    {
        _app = WebApplication.CreateSlimBuilder().Build();
        // Requests without a body echo an empty Corpo.
        _app.Map("/eco/{status:int}", async (int status, HttpRequest request) => Results.Json(
            new Eco(request.Method, await new StreamReader(request.Body).ReadToEndAsync(), request.ContentType), statusCode: status));
        _app.Map("/vazio/{status:int}", (int status) => Results.StatusCode(status));
        _app.Map("/texto/{status:int}", (int status) => Results.Text("nao e json", statusCode: status));
        Url = await ServidorLocal.IniciarAsync(_app);
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();
}

public sealed record Eco(string Metodo, string Corpo, string? Tipo);

public class ApiServiceTests(EcoFixture eco) : IClassFixture<EcoFixture>
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test writes to its own fresh file and ids
    /// start at 1.
    /// </summary>
    private readonly string _arquivoLog = Path.Combine(Directory.CreateTempSubdirectory("gravalog-").FullName, "log.jsonl");

    private ApiService Servico() => new(new HttpClient(), NullLogger<ApiService>.Instance,
        new ServiceCollection().AddSingleton<IGravaLog>(new GravaLog(_arquivoLog)).BuildServiceProvider());

    private JsonElement[] Registros() => File.ReadAllLines(_arquivoLog).Select(linha => JsonDocument.Parse(linha).RootElement.GetProperty("Registro")).ToArray();

    private static Eco LerEco(string conteudo) => JsonSerializer.Deserialize<Eco>(conteudo, JsonSerializerOptions.Web)!;

    [Fact]
    public async Task Verbos_EnviamOCorpoEGravamRequisicaoERespostaLigadas()
    {
        IApiService api = Servico();
        var url = eco.Url + "/eco/200";
        var cabecalhos = new Dictionary<string, string> { ["X-Teste"] = "1" };

        string[] conteudos =
        [
            (await api.GetAsync(url, cabecalhos, pNumeroProposta: 5)).content,
            (await api.PostAsync(5, eco.Url + "/eco/201", cabecalhos, new { a = "x y", b = (string?)null })).content,
            (await api.PostAsync(5, url, cabecalhos, new { a = "x y", b = 1 }, "application/x-www-form-urlencoded")).content,
            (await api.PutAsync(5, url, cabecalhos, new { a = 1 }, "application/json")).content,
            (await api.PutAsyncOctetStreamAsync(url, cabecalhos, "a.bin", "abc"u8.ToArray(), 5)).content,
            (await api.PatchAsync(5, url, cabecalhos, new { a = 2 }, "application/json")).content,
            (await api.DeleteAsync(url, cabecalhos, 5)).content,
        ];

        var recebidos = conteudos.Select(LerEco).ToArray();
        Assert.Equal(["GET", "POST", "POST", "PUT", "PUT", "PATCH", "DELETE"], recebidos.Select(recebido => recebido.Metodo));
        // The null property b is left out of the JSON body, and form encoding writes the space as
        // %20.
        Assert.Equal(["", "{\"a\":\"x y\"}", "a=x%20y&b=1", "{\"a\":1}", "abc", "{\"a\":2}", ""], recebidos.Select(recebido => recebido.Corpo));
        Assert.StartsWith("application/x-www-form-urlencoded", recebidos[2].Tipo);
        Assert.Equal("application/octet-stream", recebidos[4].Tipo);

        var registros = Registros();
        // Seven calls, each writing one request line and one response line.
        Assert.Equal(14, registros.Length);
        // Even lines are requests and odd lines are their responses; this holds because the calls
        // run one after another.
        var requisicoes = registros.Where((_, indice) => indice % 2 == 0).ToArray();
        var respostas = registros.Where((_, indice) => indice % 2 == 1).ToArray();
        Assert.Equal(["", "{\"a\":\"x y\"}", "a=x%20y&b=1", "{\"a\":1}", "{\"a\":2}", ""],
            requisicoes.Where((_, indice) => indice != 4).Select(registro => registro.GetProperty("Conteudo").GetString()));
        Assert.Equal([200, 201, 200, 200, 200, 200, 200], respostas.Select(registro => registro.GetProperty("StatusCode").GetInt32()));
        // Each response links to the Id of the request line just before it.
        Assert.Equal(File.ReadAllLines(_arquivoLog).Where((_, indice) => indice % 2 == 0).Select(linha => JsonDocument.Parse(linha).RootElement.GetProperty("Id").GetInt32()),
            respostas.Select(registro => registro.GetProperty("IdRequisicao").GetInt32()));
        Assert.All(registros, registro => Assert.Equal(5, registro.GetProperty("NumeroProposta").GetInt32()));
    }

    [Fact]
    public async Task Tipados_LeemOCorpoOuFalhamComOMotivo()
    {
        var api = Servico();

        var (get, _) = await api.GetAsync<Eco>(eco.Url + "/eco/200");
        // A 204 with no body gives a null object instead of throwing.
        var (vazio, statusVazio) = await api.GetAsync<Eco>(eco.Url + "/vazio/204");
        var (post, _) = await api.PostAsync<object, Eco>(eco.Url + "/eco/200", new { a = 1 });
        var (patch, _) = await api.PatchAsync<object, Eco>(eco.Url + "/eco/200", new { a = 1 });
        // A 404 on the typed delete is returned, not thrown.
        var (delete, statusDelete) = await api.DeleteAsync<Eco>(eco.Url + "/eco/404", []);
        // The type is checked by name below, so any exception type is accepted here.
        var naoJson = await Assert.ThrowsAnyAsync<Exception>(() => api.GetAsync<Eco>(eco.Url + "/texto/200"));

        Assert.Equal(("GET", "POST", "PATCH", "DELETE"), (get!.Metodo, post!.Metodo, patch!.Metodo, delete!.Metodo));
        Assert.Equal((null, HttpStatusCode.NoContent, HttpStatusCode.NotFound), (vazio, statusVazio, statusDelete));
        Assert.Equal("JsonDifferentThanExpectedException", naoJson.GetType().Name);
        Assert.Equal("nao e json", naoJson.Data["RespostaParceiro"]);
        await Assert.ThrowsAsync<UnauthorizedException>(() => api.PostAsync<Eco>(eco.Url + "/eco/401"));
        // With the throw flag, a 500 surfaces as the FluentValidation ValidationException.
        await Assert.ThrowsAsync<ValidationException>(() => api.GetAsync(eco.Url + "/eco/500", pThrowIfNotSucessOrNullResponse: true));
    }

    [Fact]
    public async Task OneOf_SeparaSucessoDeErro()
    {
        var api = Servico();
        Task<OneOf.OneOf<Eco, IXTEREN.Padrao.Modelos.ApiErrorResponse<Eco>>> Post(string rota) =>
            api.PostAsync<object, Eco, Eco>(eco.Url + rota, new { a = 1 });

        var sucesso = await Post("/eco/200");
        var erro = await Post("/eco/400");
        var erroTexto = await Post("/texto/400");
        var vazio = await Post("/vazio/200");

        Assert.Equal("POST", sucesso.AsT0.Metodo);
        Assert.Equal((HttpStatusCode.BadRequest, "POST"), (erro.AsT1.StatusCode, erro.AsT1.Data!.Metodo));
        // A non-JSON error body leaves Data null and keeps the raw text in Response.
        Assert.Equal((null, "nao e json"), (erroTexto.AsT1.Data, erroTexto.AsT1.Response));
        // An empty 200 body falls into the error branch with OK status.
        Assert.Equal((HttpStatusCode.OK, null), (vazio.AsT1.StatusCode, vazio.AsT1.Data));
        await Assert.ThrowsAsync<UnauthorizedException>(() => Post("/eco/401"));
        Assert.Equal("JsonDifferentThanExpectedException", (await Assert.ThrowsAnyAsync<Exception>(() => Post("/texto/200"))).GetType().Name);
    }

    [Fact]
    public async Task Contexto_GravaPeloChamadorEDisposeOLimpa()
    {
        var api = Servico();

        await api.AddLogApiContext("consulta-teste", 9).GetAsync(eco.Url + "/eco/200");
        api.Dispose();

        var registros = Registros();
        // Url holds only the path, not the host and port.
        Assert.Equal(("consulta-teste", 9, "/eco/200"), (registros[0].GetProperty("CallerInfo").GetString(), registros[0].GetProperty("NumeroProposta").GetInt32(), registros[0].GetProperty("Url").GetString()));
        // The response links to request Id 1, the first line of this test's file.
        Assert.Equal((1, 200), (registros[1].GetProperty("IdRequisicao").GetInt32(), registros[1].GetProperty("StatusCode").GetInt32()));
        // Dispose clears the ambient context set by AddLogApiContext.
        Assert.Null(ApiRequestContextService.Get());
    }
}
