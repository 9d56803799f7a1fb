/*
 * End-to-end tests of the example app through one shared ExemploFactory: token issue and use, API
 * key and webhook key checks, the Sistema header, the local-only route, model validation, the
 * processing pipeline, the health check and the Swagger document. Each test builds its client from
 * the factory with the headers it needs and asserts on status codes and JSON bodies. The
 * X-Teste-Ip header, read by the factory's startup filter, lets a test choose the caller's IP.
 * Tests share the factory's app instance and its temporary folder for their whole run.
 */
using System.Net;
using System.Net.Http.Json;
using Xunit;

namespace IXTEREN.ApiCommons.Tests;

public class PipelineTests(ExemploFactory exemplo) : IClassFixture<ExemploFactory>
{
    [Fact]
    public async Task Token_EmitidoPelaRotaDaAcessoAoUsuarioAtual()
    {
        // Uses the factory's default login, password and sistema "1".
        var token = await exemplo.TokenAsync();

        var resposta = await exemplo.Cliente(token: token).GetAsync("/usuario");

        Assert.Equal(HttpStatusCode.OK, resposta.StatusCode);
        var usuario = await resposta.JsonAsync();
        Assert.Equal(101, usuario.GetProperty("codigoUsuario").GetInt32());
        Assert.Equal("ana.wallet", usuario.GetProperty("login").GetString());
    }

    [Fact]
    public async Task Token_SistemaOnCredUsaOsUsuariosDoProdutoOnCred()
    {
        // Sistema "2" has its own users: these credentials work there and the user code differs
        // from the one under sistema "1".
        var token = await exemplo.TokenAsync("bruno.oncred", "senha-oncred", sistema: "2");

        var usuario = await (await exemplo.Cliente("2", token: token).GetAsync("/usuario")).JsonAsync();
        // Credentials valid under sistema "1" are refused under sistema "2" with 400, so users are
        // not shared between systems.
        var recusado = await exemplo.Cliente("2").PostAsJsonAsync("/auth/token", new { login = "ana.wallet", senha = "senha-wallet" });

        Assert.Equal(202, usuario.GetProperty("codigoUsuario").GetInt32());
        Assert.Equal(HttpStatusCode.BadRequest, recusado.StatusCode);
    }

    [Fact]
    public async Task Token_SenhaErradaVoltaComoOutputErrorApi()
    {
        // A wrong password is returned as 400 with TipoExcecao and Mensagem, not as a 401 with a
        // Code field.
        var resposta = await exemplo.Cliente().PostAsJsonAsync("/auth/token", new { login = "ana.wallet", senha = "errada" });

        Assert.Equal(HttpStatusCode.BadRequest, resposta.StatusCode);
        var erro = await resposta.JsonAsync();
        Assert.Equal("MsgErroException", erro.GetProperty("TipoExcecao").GetString());
        Assert.Equal("Usuário ou senha inválidos.", erro.GetProperty("Mensagem").GetString());
    }

    /// <summary>
    /// A missing header, a scheme other than Bearer, an empty token and a malformed JWT are each
    /// answered with 401, a Bearer challenge and their own code.
    /// </summary>
    [Theory]
    [InlineData(null, "missing_authorization")]
    [InlineData("Basic abc", "invalid_authorization")]
    [InlineData("Bearer ", "invalid_authorization")]
    [InlineData("Bearer abc.def.ghi", "invalid_token")]
    public async Task RotaProtegida_SemTokenValidoResponde401Json(string? authorization, string codigo)
    {
        var cliente = exemplo.Cliente();
        // Added without validation so values such as "Bearer " with no token reach the server as
        // written.
        if (authorization is not null) cliente.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", authorization);

        var resposta = await cliente.GetAsync("/usuario");

        Assert.Equal(HttpStatusCode.Unauthorized, resposta.StatusCode);
        Assert.Equal("Bearer", resposta.Headers.WwwAuthenticate.Single().Scheme);
        Assert.Equal(codigo, (await resposta.JsonAsync()).GetProperty("Code").GetString());
    }

    [Fact]
    public async Task ApiKey_ChaveErradaResponde401EWebhookUsaAChaveDeWebhook()
    {
        // The wrong key is echoed back in the error message, as the assertion below expects.
        var errada = await exemplo.Cliente(chave: "errada").GetAsync("/usuario");
        // With no key given, the client sends the general key, which the webhook route rejects;
        // only the webhook key is accepted and gives 202.
        var webhookComChaveGeral = await exemplo.Cliente(null).PostAsJsonAsync("/webhook/eventos", new { evento = 1 });
        var webhook = await exemplo.Cliente(null, chave: "chave-webhook").PostAsJsonAsync("/webhook/eventos", new { evento = 1 });

        Assert.Equal(HttpStatusCode.Unauthorized, errada.StatusCode);
        Assert.Equal("Chave inválida - errada", (await errada.JsonAsync()).GetProperty("mensagem").GetString());
        Assert.Equal(HttpStatusCode.Unauthorized, webhookComChaveGeral.StatusCode);
        Assert.Equal(HttpStatusCode.Accepted, webhook.StatusCode);
    }

    [Fact]
    public async Task Sistema_HeaderAusenteOuInvalidoResponde400()
    {
        // Both a missing Sistema header and a non-numeric one give 400 with the same plain-text
        // message.
        var ausente = await exemplo.Cliente(null).PostAsJsonAsync("/clientes", new { nome = "a", idade = 30 });
        var invalido = await exemplo.Cliente("abc").PostAsJsonAsync("/clientes", new { nome = "a", idade = 30 });

        Assert.Equal(HttpStatusCode.BadRequest, ausente.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, invalido.StatusCode);
        Assert.Equal("Sistema não recebido no header ou com valor inválido.", await ausente.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// A private address gets 404 on the internal route, an IPv4-mapped loopback address is
    /// accepted, and the token route accepts any caller.
    /// </summary>
    [Theory]
    [InlineData("10.1.2.3", "/clientes", HttpStatusCode.NotFound)]
    [InlineData("::ffff:127.0.0.1", "/clientes", HttpStatusCode.OK)]
    [InlineData("10.1.2.3", "/auth/token", HttpStatusCode.OK)]
    public async Task RotaInterna_SoAceitaChamadorLocal(string ip, string rota, HttpStatusCode esperado)
    {
        var cliente = exemplo.Cliente();
        cliente.DefaultRequestHeaders.Add("X-Teste-Ip", ip);

        var resposta = rota == "/clientes"
            ? await cliente.PostAsJsonAsync(rota, new { nome = "a", idade = 30 })
            : await cliente.PostAsJsonAsync(rota, new { login = "ana.wallet", senha = "senha-wallet" });

        Assert.Equal(esperado, resposta.StatusCode);
    }

    [Fact]
    public async Task Validacao_ModeloInvalidoResponde400ComAsMensagens()
    {
        // Name is missing and age 5 is out of range, so both messages come back in that order.
        var resposta = await exemplo.Cliente().PostAsJsonAsync("/clientes", new { idade = 5 });

        Assert.Equal(HttpStatusCode.BadRequest, resposta.StatusCode);
        var erro = await resposta.JsonAsync();
        Assert.Equal("invalid_request", erro.GetProperty("code").GetString());
        Assert.Equal(["Nome é obrigatório.", "Idade deve estar entre 18 e 120."], erro.GetProperty("details").EnumerateArray().Select(item => item.GetString()));
    }

    [Fact]
    public async Task Esteira_EntradaInvalidaViraErroEValidaSegue()
    {
        // Without codigoUsuario the pipeline throws ArgumentException, which is answered with 500.
        var invalida = await exemplo.Cliente().PostAsJsonAsync("/esteira", new { numeroProposta = 10 });
        var valida = await exemplo.Cliente().PostAsJsonAsync("/esteira", new { numeroProposta = 10, codigoUsuario = 3 });

        Assert.Equal(HttpStatusCode.InternalServerError, invalida.StatusCode);
        Assert.Equal("ArgumentException", (await invalida.JsonAsync()).GetProperty("TipoExcecao").GetString());
        var saida = await valida.JsonAsync();
        Assert.True(saida.GetProperty("sucesso").GetBoolean());
        Assert.Equal("EstagiarEProcessarSucesso", saida.GetProperty("tipoAcaoProcessoEsteira").GetString());
    }

    [Fact]
    public async Task HealthCheck_RespondeNoFormatoOutputHealthCheck()
    {
        var resposta = await exemplo.Cliente(null).GetAsync("/hc");

        Assert.Equal(HttpStatusCode.OK, resposta.StatusCode);
        var saida = await resposta.JsonAsync();
        Assert.Equal("Healthy", saida.GetProperty("status").GetString());
        // Entries are expected in this order: configuration first, then persistence.
        Assert.Equal(["LogApiConfiguration", "LogApiPersistence"], saida.GetProperty("entries").EnumerateArray().Select(entrada => entrada.GetProperty("name").GetString()));
        Assert.Empty(saida.GetProperty("errors").EnumerateArray());

        // One extra scope that has no snapshot makes only the configuration entry unhealthy, and
        // the endpoint then answers 428 instead of 200.
        using var semSnapshot = new ExemploFactory("LogApiConfiguration:Scopes:0=sem-snapshot");
        var unhealthy = await semSnapshot.Cliente(null).GetAsync("/hc");
        Assert.Equal(HttpStatusCode.PreconditionRequired, unhealthy.StatusCode);
        Assert.Equal(["LogApiConfiguration"], (await unhealthy.JsonAsync()).GetProperty("errors").EnumerateArray().Select(erro => erro.GetProperty("name").GetString()));
    }

    [Fact]
    public async Task Swagger_DocumentaOsHeadersOTokenEOsEnums()
    {
        // Uses a client with no headers, so the Swagger document is served without the key or
        // Sistema header.
        var documento = await (await exemplo.CreateClient().GetAsync("/swagger/v1/swagger.json")).JsonAsync();

        var caminhos = documento.GetProperty("paths");
        string[] Headers(string caminho, string metodo) => caminhos.GetProperty(caminho).GetProperty(metodo).GetProperty("parameters")
            .EnumerateArray().Where(p => p.GetProperty("in").GetString() == "header").Select(p => p.GetProperty("name").GetString()!).ToArray();
        // /usuario documents both headers, the webhook only the key, and only /usuario carries a
        // security requirement.
        Assert.Equal(["Sistema", "X-Api-Key"], Headers("/usuario", "get"));
        Assert.Equal(["X-Api-Key"], Headers("/webhook/eventos", "post"));
        Assert.True(caminhos.GetProperty("/usuario").GetProperty("get").TryGetProperty("security", out _));
        Assert.False(caminhos.GetProperty("/clientes").GetProperty("post").TryGetProperty("security", out _));
        var enumEsteira = documento.GetProperty("components").GetProperty("schemas").GetProperty("OutputProcessaEsteira")
            .GetProperty("properties").GetProperty("tipoAcaoProcessoEsteira").GetProperty("enum");
        // Enum values are documented by name, not by number.
        Assert.Equal(["PararFluxo", "EstagiarEProcessarSucesso"], enumEsteira.EnumerateArray().Select(valor => valor.GetString()));
    }
}
