/*
 * Maps GET /hc, which runs the registered health checks and returns JSON with the overall status,
 * every entry with its data, and an Errors list of entries that are not Healthy. The HTTP status
 * code follows the overall status. The OpenAPI metadata declares OutputHealthCheck for the three
 * codes, while the handler itself serializes an anonymous object with matching names. The endpoint
 * is not marked anonymous, so when the fallback policy from AddApiCommonsJwtAuthentication is on,
 * callers must be authenticated.
 */
using IXTEREN.ApiCommons.Authentication;
using IXTEREN.ApiCommons.Models.Output;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace IXTEREN.ApiCommons.Endpoints;

public static class HealthCheckEndpoint
{
    public static void RegisterHealthCheckEndpoints(this WebApplication api)
    {
        api.MapGet("/hc", async (HttpContext httpContext, HealthCheckService healthCheckService) =>
            {
                var result = await healthCheckService.CheckHealthAsync();

                var outputResult = new
                {
                    Status = result.Status.ToString(),
                    Entries = result.Entries.Select(entry => new
                    {
                        Name = entry.Key,
                        Status = entry.Value.Status.ToString(),
                        Description = entry.Value.Description,
                        Data = entry.Value.Data
                    }),
                    Errors = result.Entries
                        .Where(entry => entry.Value.Status != HealthStatus.Healthy)
                        .Select(entry => new
                        {
                            Name = entry.Key,
                            Description = entry.Value.Description
                        })
                };

                // This value remains only when the overall status matches none of the cases below.
                int statusCode = StatusCodes.Status204NoContent;

                switch (result.Status)
                {
                    case HealthStatus.Healthy:
                        statusCode = StatusCodes.Status200OK;
                        break;

                    case HealthStatus.Unhealthy:
                        statusCode = StatusCodes.Status428PreconditionRequired;
                        break;

                    case HealthStatus.Degraded:
                        statusCode = StatusCodes.Status500InternalServerError;
                        break;
                }

                return Results.Json(outputResult, statusCode: statusCode);
            })
            .WithOpenApi(operation => new(operation)
            {
                OperationId = "HealthCheck",
                Summary = "Status da API",
                Tags = [new() { Name = "HealthCheck" }],
            })
            .Produces<OutputHealthCheck>(StatusCodes.Status200OK)
            .Produces<OutputHealthCheck>(StatusCodes.Status428PreconditionRequired)
            .Produces<OutputHealthCheck>(StatusCodes.Status500InternalServerError);
    }
}
