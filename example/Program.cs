// Exemplo: uma API mínima que liga as partes da biblioteca como uma API do produto faria.
using System.ComponentModel.DataAnnotations;
using IXTEREN.ApiCommons.Attributes;
using IXTEREN.ApiCommons.Authentication;
using IXTEREN.ApiCommons.Endpoints;
using IXTEREN.ApiCommons.Endpoints.Filters;
using IXTEREN.ApiCommons.HealthChecks;
using IXTEREN.ApiCommons.Helpers;
using IXTEREN.ApiCommons.Interfaces;
using IXTEREN.ApiCommons.Middlewares;
using IXTEREN.ApiCommons.Models.Configuration;
using IXTEREN.ApiCommons.Models.Input;
using IXTEREN.ApiCommons.Models.Options;
using IXTEREN.ApiCommons.Models.Output;
using IXTEREN.ApiCommons.Models.Request;
using IXTEREN.ApiCommons.Services;
using IXTEREN.Logs.Discovery;
using IXTEREN.Logs.Interfaces;
using IXTEREN.Logs.Services;
using IXTEREN.Padrao;
using IXTEREN.Padrao.Interfaces;

[assembly: LogApiRule("consulta-externa", "Wallet")]

var builder = WebApplication.CreateBuilder(args);
var raiz = builder.Environment.ContentRootPath;
// Binds the whole configuration root, not one section, to BaseAppSettings. The same instance backs
// the three settings registrations below, and its ApiSettings property backs the fourth.
var settings = builder.Configuration.Get<BaseAppSettings>()!;
// Makes DiretorioGED absolute before anything reads it: "ged" under content root /app becomes
// /app/ged, while Path.Combine keeps an already rooted value as it is.
settings.DiretorioGED = Path.Combine(raiz, settings.DiretorioGED);
// Read here, apart from the Configure call further down, because its values build the Log API
// singletons before the container exists; a missing section yields default options.
var logApi = builder.Configuration.GetSection(LogApiConfigurationOptions.SectionName).Get<LogApiConfigurationOptions>() ?? new();

// Two IAppSettings interfaces from different namespaces, so both names are spelled out in full.
builder.Services.AddSingleton<IXTEREN.ApiCommons.Models.Configuration.IAppSettings>(settings);
builder.Services.AddSingleton<IXTEREN.Padrao.Interfaces.IAppSettings>(settings);
builder.Services.AddSingleton<IConfigAmbiente>(settings);
builder.Services.AddSingleton<IApiSettings>(settings.ApiSettings);
builder.Services.AddHttpContextAccessor();
builder.Services.AddScoped<ISistemaAcessor, SistemaAcessor>();
builder.Services.AddTransient<IValidateTokenJwtService, ValidateTokenJwtService>();
builder.Services.AddTransient<IGenerateTokenJwtService, GenerateTokenJwtService>();
builder.Services.AddTransient<IUserContext, UserContext>();
builder.Services.AddApiCommonsJwtAuthentication(requireAuthenticatedUserByDefault: false);
builder.Services.AddHealthChecks()
    .AddCheck<LogApiConfigurationHealthCheck>("LogApiConfiguration")
    .AddCheck<LogApiPersistenceHealthCheck>("LogApiPersistence");
builder.AddSwaggerServices("IXTEREN.ApiCommons Exemplo", "IXTEREN.ApiCommons.Example", addJwtBearerAuth: true, requireJwtAuthByDefault: false);

// GED: documentos no GED remoto e, pelos métodos locais, em DiretorioGED.
builder.Services.AddHttpClient();
builder.Services.AddScoped<IGedService, GedService>();
builder.Services.AddSingleton<IPropostaService, PropostaService>();

// Log API: gravação das chamadas de saída, captura pelas regras habilitadas e persistência em fila.
builder.Services.Configure<LogApiConfigurationOptions>(builder.Configuration.GetSection(LogApiConfigurationOptions.SectionName));
// ArquivoGravaLog must be set: a missing key passes null to Path.Combine, which throws during
// startup.
builder.Services.AddSingleton<IGravaLog>(new GravaLog(Path.Combine(raiz, builder.Configuration["ArquivoGravaLog"]!)));
// The snapshot cache folder is resolved against the content root, and the refresh interval is
// given in seconds, e.g. 30 becomes a 30-second TimeSpan.
builder.Services.AddSingleton<ILogApiRuleStateProvider>(new LogApiSnapshotRuleStateProvider(
    Path.Combine(raiz, logApi.SnapshotCacheDirectory), logApi.ApplicationId, logApi.Scopes, TimeSpan.FromSeconds(logApi.RefreshIntervalSeconds)));
// Wallet matches the system named by the LogApiRule attribute at the top of this file.
builder.Services.AddSingleton<ILogApiApplicationContext>(new LogApiApplicationContext(logApi.ApplicationId, "Wallet"));
builder.Services.AddSingleton<ILogApiRuleApplicabilityEvaluator, LogApiRuleApplicabilityEvaluator>();
// Rules are taken from this assembly, which carries the consulta-externa attribute.
builder.Services.AddLogApiRuleCatalog(typeof(Program).Assembly);
builder.Services.AddLogApiPersistence();
// Outgoing calls of ApiService are captured with caller, proposal and user from the current
// request context. With no context, the entry gets an empty caller and a null proposal and user.
builder.Services.AddHttpClient<IApiService, ApiService>()
    .AddLogApiOutgoingCapture((_, _) => ApiRequestContextService.Get() is { } contexto
        ? new(contexto.CallerInfo ?? string.Empty, contexto.NumeroProposta, contexto.Usuario)
        : new(string.Empty, null, null));

var app = builder.Build();

// Registered first so it wraps every middleware and endpoint after it.
app.UseMiddleware<ErrorHandlingMiddleware>();
app.UseSwaggerEndpoints();
// Routing runs before the access, system and API key middlewares so that the matched endpoint's
// metadata, such as AllowExternalAccess or Webhook, is available to them.
app.UseRouting();
app.UseMiddleware<InternalEndpointRestrictionMiddleware>();
app.UseMiddleware<SistemaHeaderMiddleware>();
app.UseMiddleware<ApiKeyValidationMiddleware>(string.Empty);
app.UseAuthentication();
app.UseAuthorization();

app.RegisterHealthCheckEndpoints();
app.MapPost(IxterenAuthenticationDefaults.TokenRoute, [AllowExternalAccess] (LoginRequest login, HttpContext contexto, IGenerateTokenJwtService tokens) =>
    tokens.GerarTokenJwt(ConfigurationHelper.GetApiNamespace() ?? "UnknownAudience", login, contexto.Connection.RemoteIpAddress?.ToString() ?? string.Empty));
// RequireAuthorization applies the default authorization policy to this route only.
app.MapGet("/usuario", [AllowExternalAccess] (IUserContext usuario) => usuario.GetCurrentUser()).RequireAuthorization();
// The filter checks the data annotations before the handler, which echoes the client back; an
// omitted Idade stays 0 and fails the 18 to 120 range.
app.MapPost("/clientes", (Cliente cliente) => cliente).AddEndpointFilter<DataAnnotationsValidationFilter<Cliente>>();
app.MapPost("/esteira", (InputProcessaEsteira entrada) =>
{
    // Invalid input ends the request with an exception, so SeguirEsteira is returned only for
    // valid input.
    entrada.ThrowsIfInvalid();
    return OutputProcessaEsteira.SeguirEsteira;
});
// The event is answered with 202 Accepted and not otherwise used.
app.MapPost("/webhook/eventos", [Webhook] (Dictionary<string, object> evento) => Results.Accepted());
// GetSistemaRequest throws when no system was stored for the request, so these GED routes need the
// system to be given.
app.MapPost("/ged", (GEDRequest documento, IGedService ged, ISistemaAcessor sistema) =>
    ged.SalvarDocumentoAsync((int)sistema.GetSistemaRequest(), documento));
app.MapGet("/ged/{proposta:int}/{nome}", (int proposta, string nome, IGedService ged, ISistemaAcessor sistema) =>
    ged.DownloadDocumentoAsync((int)sistema.GetSistemaRequest(), new GEDRequest { NumeroProposta = proposta, NomeArquivo = nome }));
// The rule key must match the consulta-externa rule declared at the top. UrlExterna must be
// configured, and only the content of the reply is returned.
app.MapGet("/externo/{proposta:int}", async (int proposta, IApiService api) =>
    (await api.AddLogApiContext("consulta-externa", proposta).GetAsync(app.Configuration["UrlExterna"]!)).content);

app.Run();

public class Cliente
{
    [Required(ErrorMessage = "Nome é obrigatório.")]
    public string? Nome { get; set; }

    [Range(18, 120, ErrorMessage = "Idade deve estar entre 18 e 120.")]
    public int Idade { get; set; }
}
