/*
 * Helpers shared by the test classes: a WebApplicationFactory that hosts the example app in a test
 * server, and a starter that runs an app on a real local socket. ExemploFactory creates a
 * temporary folder per instance for the GED directory and the JSON-lines log file, applies extra
 * settings given as "Key=value", and inserts a startup filter that sets the caller's IP from a
 * request header. Its Cliente and TokenAsync build HttpClients with the key, Sistema and Bearer
 * headers. TokenAsync obtains its token from the "/auth/token" route. RegistrosGravaLog reads back
 * what the app wrote to the log file.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace IXTEREN.ApiCommons.Tests;

/// <summary>
/// O exemplo num TestServer, com pasta GED e arquivo de log temporários e os settings dados ("Chave=valor").
/// O IP do chamador vem do header X-Teste-Ip, loopback quando ausente.
/// </summary>
public sealed class ExemploFactory : WebApplicationFactory<Program>
{
    private readonly string[] _settings;

    public ExemploFactory() : this([])
    {
    }

    internal ExemploFactory(params string[] settings) => _settings = settings;

    /// <summary>
    /// Initialized once per factory instance, so each factory gets its own empty temporary folder,
    /// and the GED directory and log file inside it are not shared between factories.
    /// </summary>
    public string Pasta { get; } = Directory.CreateTempSubdirectory("exemplo-").FullName;
    public string ArquivoGravaLog => Path.Combine(Pasta, "gravalog.jsonl");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseEnvironment("Development");
        builder.UseSetting("DiretorioGED", Path.Combine(Pasta, "ged"));
        builder.UseSetting("ArquivoGravaLog", ArquivoGravaLog);
        foreach (var setting in _settings)
        {
            // Splits at the first '=', so a value may itself contain '='; a setting with no '='
            // gives IndexOf -1 and the range slice throws ArgumentOutOfRangeException.
            builder.UseSetting(setting[..setting.IndexOf('=')], setting[(setting.IndexOf('=') + 1)..]);
        }
        // A startup filter wraps the whole pipeline, so the IP is set before any of the app's own
        // middleware reads RemoteIpAddress.
        builder.ConfigureServices(services => services.AddTransient<IStartupFilter, IpDoChamador>());
    }

    /// <summary>
    /// Passing null for sistema omits the Sistema header; the key header is always sent, with
    /// "chave-exemplo" unless another key is given.
    /// </summary>
    public HttpClient Cliente(string? sistema = "1", string chave = "chave-exemplo", string? token = null)
    {
        var cliente = CreateClient();
        cliente.DefaultRequestHeaders.Add("X-Api-Key", chave);
        if (sistema is not null) cliente.DefaultRequestHeaders.Add("Sistema", sistema);
        if (token is not null) cliente.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
        return cliente;
    }

    public async Task<string> TokenAsync(string login = "ana.wallet", string senha = "senha-wallet", string sistema = "1")
    {
        var resposta = await Cliente(sistema).PostAsJsonAsync("/auth/token", new { login, senha });
        return (await resposta.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("accessToken").GetString()!;
    }

    /// <summary>
    /// Each line is parsed as its own JSON document; when nothing has been logged yet the file is
    /// absent and the result is empty.
    /// </summary>
    public IEnumerable<JsonElement> RegistrosGravaLog() => File.Exists(ArquivoGravaLog)
        ? File.ReadAllLines(ArquivoGravaLog).Select(linha => JsonDocument.Parse(linha).RootElement)
        : [];

    private sealed class IpDoChamador : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((contexto, proximo) =>
            {
                // Without the header the caller is loopback; a value that is not an IP address
                // makes IPAddress.Parse throw FormatException and the request fails.
                contexto.Connection.RemoteIpAddress = IPAddress.Parse(contexto.Request.Headers["X-Teste-Ip"].FirstOrDefault() ?? "127.0.0.1");
                return proximo(contexto);
            });
            next(app);
        };
    }
}

public static class ServidorLocal
{
    /// <summary>
    /// Inicia o app em 127.0.0.1 numa porta livre e devolve o endereço.
    /// </summary>
    public static async Task<string> IniciarAsync(WebApplication app)
    {
        // Port 0 lets the operating system choose a free port, so the real address is only known
        // after StartAsync and is read from the server's address feature.
        app.Urls.Add("http://127.0.0.1:0");
        await app.StartAsync();
        return app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
    }

    public static async Task<JsonElement> JsonAsync(this HttpResponseMessage resposta) =>
        await resposta.Content.ReadFromJsonAsync<JsonElement>();
}
