/*
 * Tests the JWT issuing and validation services and the binding of BaseAppSettings from JSON. A
 * shared helper builds a token generator; the token tests issue a token and pass it to both
 * validator classes, checking claims, lifetime and audience. The settings test binds a JSON stream
 * and checks the GED path helper.
 */
using System.Text;
using IXTEREN.ApiCommons.Helpers;
using IXTEREN.ApiCommons.Models.Configuration;
using IXTEREN.ApiCommons.Models.Request;
using IXTEREN.ApiCommons.Services;
using IXTEREN.Padrao.Exceptions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace IXTEREN.ApiCommons.Tests;

public class TokenEConfiguracaoTests
{
    /// <summary>
    /// Each call builds a fresh DefaultHttpContext with Items["Sistema"] set to 1 and settings with
    /// Produto 1, so tests share no state.
    /// </summary>
    private static GenerateTokenJwtService Gerador()
    {
        var acessor = new HttpContextAccessor { HttpContext = new DefaultHttpContext() };
        acessor.HttpContext.Items["Sistema"] = 1;
        return new GenerateTokenJwtService(NullLogger<GenerateTokenJwtService>.Instance, new BaseAppSettings { Produto = 1 }, new SistemaAcessor(acessor));
    }

    [Fact]
    public async Task Token_EmitidoEAceitoPelosDoisValidadores()
    {
        var token = await Gerador().GerarTokenJwt("api-teste", new LoginRequest { Login = "ana.wallet", Senha = "senha-wallet" }, "127.0.0.1");

        var validado = new ValidateTokenJwtService().ValidarTokenJwt("api-teste", token!.AccessToken, out var erro);
        var antigo = new ValidatTokenJwtService().ValidarTokenJwt("api-teste", token.AccessToken, out var erroAntigo);
        // "outra-api" differs from the "api-teste" audience used when issuing, so validation
        // returns null and the error mentions Audience.
        var outraAudiencia = new ValidateTokenJwtService().ValidarTokenJwt("outra-api", token.AccessToken, out var erroAudiencia);

        Assert.True(string.IsNullOrEmpty(erro));
        Assert.Equal("ana.wallet", validado.Subject);
        Assert.Equal("101", validado.Claims.Single(claim => claim.Type == "codigo_usuario").Value);
        Assert.Equal(900, token.ExpiresIn);
        // Comparing RawData shows both validator classes accept the identical token text.
        Assert.Equal(validado.RawData, antigo!.RawData);
        Assert.True(string.IsNullOrEmpty(erroAntigo));
        Assert.Null(outraAudiencia);
        Assert.Contains("Audience", erroAudiencia);
    }

    [Fact]
    public async Task Token_SenhaErradaERecusada()
    {
        var erro = await Assert.ThrowsAsync<MsgErroException>(() =>
            Gerador().GerarTokenJwt("api-teste", new LoginRequest { Login = "ana.wallet", Senha = "errada" }, "127.0.0.1"));

        Assert.Equal("Usuário ou senha inválidos.", erro.Message);
    }

    [Fact]
    public void BaseAppSettings_LidoDoJsonMontaOCaminhoGedDentroDaPastaDaProposta()
    {
        const string json = """
            { "Produto": 2, "UrlApiGed": "http://127.0.0.1:5081", "DiretorioGED": "/dados/ged", "UrlAppContabil": "http://127.0.0.1:5082",
              "ApiSettings": { "ApiKey": "k", "WebhookApiKey": "w", "UserSettings": { "LoginUsuario": "sistema" } } }
            """;
        // The JSON key UrlAppContabil is read back through URL_Contabil, and the nested
        // ApiSettings object is exposed via IApiSettings.
        var settings = new ConfigurationBuilder().AddJsonStream(new MemoryStream(Encoding.UTF8.GetBytes(json))).Build().Get<BaseAppSettings>()!;
        IApiSettings apiSettings = settings.ApiSettings;

        Assert.Equal(2, settings.Produto);
        Assert.Equal("http://127.0.0.1:5081", settings.UrlApiGed);
        Assert.Equal("http://127.0.0.1:5082", settings.URL_Contabil);
        Assert.Equal(("k", "w", "sistema"), (apiSettings.ApiKey, apiSettings.WebhookApiKey, apiSettings.UserSettings.LoginUsuario));
        // The path joins DiretorioGED, the proposal number and the file name, so "/dados/ged", 12
        // and "a.pdf" give "/dados/ged/12/a.pdf"; a name leaving that folder or an absolute name
        // throws ArgumentException.
        Assert.Equal("/dados/ged/12/a.pdf", settings.CaminhoDocumentoGed(12, "a.pdf"));
        Assert.Throws<ArgumentException>(() => settings.CaminhoDocumentoGed(1, "../12/a.pdf"));
        Assert.Throws<ArgumentException>(() => settings.CaminhoDocumentoGed(1, "/etc/passwd"));
    }
}
