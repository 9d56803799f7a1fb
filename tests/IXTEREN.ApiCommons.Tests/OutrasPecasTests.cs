/*
 * Tests the pieces the example app does not wire: API key validation, the JWT header middleware
 * with its token service, and the error handling middleware in both response formats. ClienteAsync
 * builds a minimal app on the test server with ErrorHandlingMiddleware first and the optional key
 * and token middleware after it. It maps routes that return the token subject, stay open, serve a
 * webhook, or throw a chosen exception. Tests send requests through it and read status codes and
 * JSON bodies.
 */
using System.Net;
using System.Security.Claims;
using FluentValidation;
using FluentValidation.Results;
using IXTEREN.ApiCommons.Helpers;
using IXTEREN.ApiCommons.Interfaces;
using IXTEREN.ApiCommons.Middlewares;
using IXTEREN.ApiCommons.Models.Configuration;
using IXTEREN.ApiCommons.Services;
using IXTEREN.Padrao.Exceptions;
using IXTEREN.Token.Infraestrutura;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace IXTEREN.ApiCommons.Tests;

/// <summary>
/// As peças que o exemplo não usa, ligadas por um chamador: UseApiKeyValidation, JwtBearerAuthHeaderMiddleware
/// com ValidatTokenJwtService, e ErrorHandlingMiddleware nos dois formatos.
/// </summary>
public class OutrasPecasTests
{
    /// <summary>
    /// Error handling is added first so exceptions thrown by the key and token middleware are also
    /// turned into JSON responses; externalConsumer picks the format with Status, Code and Message
    /// instead of the one with TipoExcecao.
    /// </summary>
    private static async Task<HttpClient> ClienteAsync(bool externalConsumer, bool autenticar)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Services.AddTransient<IValidateTokenJwtService, ValidatTokenJwtService>();
        var app = builder.Build();
        app.UseMiddleware<ErrorHandlingMiddleware>(externalConsumer);
        if (autenticar)
        {
            app.UseApiKeyValidation(new BaseApiSettings { ApiKey = "geral", WebhookApiKey = "gancho" });
            app.UseMiddleware<JwtBearerAuthHeaderMiddleware>();
        }
        // Answers with the "sub" claim when the request is authenticated and with "anônimo"
        // otherwise.
        app.MapGet("/sub", (ClaimsPrincipal usuario) => usuario.Identity!.IsAuthenticated ? usuario.FindFirst("sub")?.Value : "anônimo");
        app.MapPost("/auth/token", () => "livre");
        app.MapGet("/webhook/x", () => "gancho");
        // The route segment chooses the exception; any unlisted value throws
        // InvalidOperationException with an inner IOException.
        app.MapGet("/erro/{tipo}", string (string tipo) => throw (tipo switch
        {
            "msg" => new MsgErroException("falhou"),
            "agregada" => new AggregateException(new UnauthorizedException("sem acesso")),
            "validacao" => new ValidationException([new ValidationFailure("Nome", "nome vazio")]),
            "parceiro" => new MsgErroException("parceiro") { StatusCodeParceiro = 422 },
            _ => new InvalidOperationException("externa", new IOException("interna"))
        }));
        await app.StartAsync();
        return app.GetTestClient();
    }

    private static HttpRequestMessage Pedido(string rota, string? chave, string? authorization = null)
    {
        // The token route is mapped only for POST, so it must be requested with POST to reach the
        // handler.
        var pedido = new HttpRequestMessage(rota == "/auth/token" ? HttpMethod.Post : HttpMethod.Get, rota);
        if (chave is not null) pedido.Headers.Add("X-Api-Key", chave);
        // Added without validation so malformed values, such as a lowercased header, are sent
        // exactly as written.
        if (authorization is not null) pedido.Headers.TryAddWithoutValidation("Authorization", authorization);
        return pedido;
    }

    [Fact]
    public async Task ChaveETokenAntigos_ProtegemAsRotasQuandoUsados()
    {
        var cliente = await ClienteAsync(externalConsumer: true, autenticar: true);
        // The token is signed for the API namespace from configuration, expires in five minutes
        // and carries the subject "ana" and no extra claims.
        var bearer = "Bearer " + TokenService.GenerateJwtToken(ConfigurationHelper.GetApiNamespace()!, DateTime.Now.AddMinutes(5), "ana", []);

        var semChave = await cliente.SendAsync(Pedido("/sub", null, bearer));
        var semToken = await cliente.SendAsync(Pedido("/sub", "geral"));
        // The whole header is lowercased, scheme included, and the middleware rejects it as
        // invalid_authorization.
        var minusculo = await cliente.SendAsync(Pedido("/sub", "geral", bearer.ToLower()));
        var valido = await cliente.SendAsync(Pedido("/sub", "geral", bearer));
        // The token route passes with only the key, since no Authorization header is sent.
        var rotaToken = await cliente.SendAsync(Pedido("/auth/token", "geral"));
        // The general key is not accepted on a webhook route, even with a valid token; only the
        // webhook key opens it.
        var webhookChaveGeral = await cliente.SendAsync(Pedido("/webhook/x", "geral", bearer));
        var webhook = await cliente.SendAsync(Pedido("/webhook/x", "gancho", bearer));

        Assert.Equal(HttpStatusCode.Unauthorized, semChave.StatusCode);
        // A missing key surfaces as UnauthorizedException through the error middleware, while
        // missing or bad tokens answer with their own Code field.
        Assert.Equal("UnauthorizedException", (await semChave.JsonAsync()).GetProperty("tipoExcecao").GetString());
        Assert.Equal("missing_authorization", (await semToken.JsonAsync()).GetProperty("Code").GetString());
        Assert.Equal("invalid_authorization", (await minusculo.JsonAsync()).GetProperty("Code").GetString());
        Assert.Equal("ana", await valido.Content.ReadAsStringAsync());
        Assert.Equal("livre", await rotaToken.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.Unauthorized, webhookChaveGeral.StatusCode);
        Assert.Equal("gancho", await webhook.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ErrorHandling_ConsumidorExternoRecebeErrorResponse()
    {
        var cliente = await ClienteAsync(externalConsumer: true, autenticar: false);

        var resposta = await cliente.GetAsync("/erro/msg");

        Assert.Equal(HttpStatusCode.BadRequest, resposta.StatusCode);
        var erro = await resposta.JsonAsync();
        Assert.Equal((400, "MsgErroException", "falhou"), (erro.GetProperty("Status").GetInt32(), erro.GetProperty("Code").GetString(), erro.GetProperty("Message").GetString()));
    }

    [Theory]
    [InlineData("agregada", HttpStatusCode.Unauthorized, "UnauthorizedException", "sem acesso")]
    [InlineData("validacao", HttpStatusCode.BadRequest, "ValidationException", "Erro : nome vazio")]
    [InlineData("parceiro", (HttpStatusCode)422, "MsgErroException", null)]
    [InlineData("outra", HttpStatusCode.InternalServerError, "InvalidOperationException", "Erro 1: interna")]
    public async Task ErrorHandling_StatusEDetalhesPorTipoDeExcecao(string tipo, HttpStatusCode status, string tipoExcecao, string? detalhe)
    {
        var cliente = await ClienteAsync(externalConsumer: false, autenticar: false);

        var resposta = await cliente.GetAsync("/erro/" + tipo);

        Assert.Equal(status, resposta.StatusCode);
        Assert.Equal(tipoExcecao, (await resposta.JsonAsync()).GetProperty("TipoExcecao").GetString());
        Assert.Contains(detalhe ?? tipo, await resposta.Content.ReadAsStringAsync());
    }
}
