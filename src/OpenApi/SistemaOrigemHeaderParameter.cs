/*
 * Adds a required integer header named Sistema to each documented operation. It skips operations
 * with no relative path, the hc path, any path containing webhook in any casing, and operations
 * that already declare a Sistema parameter.
 */
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace IXTEREN.ApiCommons.OpenApi;

public class SistemaOrigemHeaderParameter : IOperationFilter
{
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        // Ignora determinados endpoints
        var relativePath = context.ApiDescription.RelativePath;
        if (string.IsNullOrEmpty(relativePath)) { return; }
        if (relativePath == "hc" || relativePath.ToLower().Contains("webhook")) { return; }

        if (operation.Parameters == null)
            operation.Parameters = new List<OpenApiParameter>();

        // Returning here keeps a second pass, or another filter that already added the header,
        // from listing Sistema twice.
        if (operation.Parameters.Any(p => p.Name == "Sistema"))
            return;



        operation.Parameters.Add(new OpenApiParameter
        {
            Name = "Sistema",
            In = ParameterLocation.Header,
            Required = true,
            Schema = new OpenApiSchema { Type = "integer" },
            Description = "Esse header é necessário para identificar o sistema que chamou o serviço"
        });
    }
}
