// Stand-in for the GED document API (not served by any registry): a minimal ASP.NET app answering the five
// calls of WebApiGedClient. Files are kept in <PastaDocumentos>/<Sistema>/<proposta>/; every route but /hc
// needs the x-api-key header equal to the ApiKey setting. Settings (command line or environment):
// PastaDocumentos (default "documentos"), ApiKey (default "chave-ged"), Urls (default http://127.0.0.1:5081).
using System.IO.Compression;
using HeyRed.Mime;

namespace GedApi;

public static class Program
{
    public static void Main(string[] args) => Criar(args).Run();

    public static WebApplication Criar(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.WebHost.UseUrls(builder.Configuration["Urls"] ?? "http://127.0.0.1:5081");
        var app = builder.Build();
        var pasta = Path.GetFullPath(app.Configuration["PastaDocumentos"] ?? "documentos", app.Environment.ContentRootPath);
        var chave = app.Configuration["ApiKey"] ?? "chave-ged";
        Directory.CreateDirectory(pasta);

        app.Use(async (contexto, proximo) =>
        {
            if (contexto.Request.Path != "/hc" && contexto.Request.Headers["x-api-key"] != chave)
            {
                await Results.Json(new Resposta(false, "x-api-key inválida."), statusCode: 401).ExecuteAsync(contexto);
                return;
            }
            await proximo(contexto);
        });

        app.MapPost("/api/documentos", (HttpRequest request, Documento documento) =>
        {
            if (PastaProposta(request, documento.NumeroProposta) is not { } destino || !NomeValido(documento.NomeArquivo))
            {
                return Results.BadRequest(new Resposta(false, "Sistema ou nome de arquivo inválido."));
            }
            Directory.CreateDirectory(destino);
            File.WriteAllBytes(Path.Combine(destino, documento.NomeArquivo), Convert.FromBase64String(documento.ArquivoBase64 ?? string.Empty));
            return Results.Ok(new Resposta(true, "Documento salvo."));
        });

        app.MapGet("/api/documentos/{proposta:int}/{nome}", (HttpRequest request, int proposta, string nome) =>
            ArquivoDa(request, proposta, nome) is { } arquivo
                ? Results.Ok(new Arquivo(true, null, nome, MimeTypesMap.GetMimeType(nome), Convert.ToBase64String(File.ReadAllBytes(arquivo))))
                : Results.NotFound(new Resposta(false, "Documento não encontrado.")));

        app.MapGet("/api/documentos/{proposta:int}", (HttpRequest request, int proposta) =>
        {
            if (PastaProposta(request, proposta) is not { } origem || !Directory.Exists(origem))
            {
                return Results.NotFound(new Resposta(false, "Proposta sem documentos."));
            }
            using var zip = new MemoryStream();
            ZipFile.CreateFromDirectory(origem, zip);
            return Results.Ok(new Arquivo(true, null, $"proposta-{proposta}.zip", "application/zip", Convert.ToBase64String(zip.ToArray())));
        });

        app.MapDelete("/api/documentos/{proposta:int}/{nome}", (HttpRequest request, int proposta, string nome) =>
        {
            if (ArquivoDa(request, proposta, nome) is not { } arquivo)
            {
                return Results.NotFound(new Resposta(false, "Documento não encontrado."));
            }
            File.Delete(arquivo);
            return Results.Ok(new Resposta(true, "Documento removido."));
        });

        app.MapGet("/hc", () =>
        {
            var status = Directory.Exists(pasta) ? "Healthy" : "Unhealthy";
            return new
            {
                Status = status,
                Entries = new[] { new { Name = "Armazenamento", Status = status, Description = pasta, Data = new Dictionary<string, object>() } },
                Errors = Array.Empty<object>()
            };
        });

        return app;

        // Nulo quando o header Sistema falta ou não é um número.
        string? PastaProposta(HttpRequest request, int proposta) =>
            int.TryParse(request.Headers["Sistema"], out var sistema) ? Path.Combine(pasta, sistema.ToString(), proposta.ToString()) : null;

        string? ArquivoDa(HttpRequest request, int proposta, string nome) =>
            NomeValido(nome) && PastaProposta(request, proposta) is { } origem && File.Exists(Path.Combine(origem, nome)) ? Path.Combine(origem, nome) : null;
    }

    private static bool NomeValido(string nome) => !string.IsNullOrWhiteSpace(nome) && Path.GetFileName(nome) == nome && nome is not ("." or "..");

    private sealed record Documento(int NumeroProposta, string NomeArquivo, string? ArquivoBase64);

    private record Resposta(bool Sucesso, string? Mensagem);

    private sealed record Arquivo(bool Sucesso, string? Mensagem, string NomeArquivo, string MimeType, string ArquivoBase64) : Resposta(Sucesso, Mensagem);
}
