/*
 * Documents a required X-Api-Key string header on each operation, but only when the injected API
 * settings hold a non-blank key. With no key configured, the generated document lists no such
 * header.
 */
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using IXTEREN.ApiCommons.Models.Configuration;

namespace IXTEREN.ApiCommons.OpenApi;

public class XApiKeyHeaderParameter : IOperationFilter, IXTEREN.Padrao.Interfaces.IScoped
{
    private readonly IApiSettings _apiSettings;

    public XApiKeyHeaderParameter(IXTEREN.ApiCommons.Models.Configuration.IApiSettings apiSettings)
    {
        // A null settings object fails at construction time instead of during document generation.
        _apiSettings = apiSettings ?? throw new ArgumentNullException(nameof(apiSettings));
    }

    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        // Only add if API Key is configured
        if (string.IsNullOrWhiteSpace(_apiSettings?.ApiKey))
            return;

        if (operation.Parameters == null)
            operation.Parameters = new List<OpenApiParameter>();

        // Skips operations that already carry the header, so it is never listed twice.
        if (operation.Parameters.Any(p => p.Name == "X-Api-Key"))
            return;

        operation.Parameters.Add(new OpenApiParameter
        {
            Name = "X-Api-Key",
            In = ParameterLocation.Header,
            Required = true,
            Schema = new OpenApiSchema { Type = "string" },
            Description = "API key required to access this endpoint"
        });
    }
}
